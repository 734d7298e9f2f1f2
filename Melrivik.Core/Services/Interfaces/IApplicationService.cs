/*
 * Declares the application-wide calls implemented by ApplicationService: version and language
 * checks, user lists, public sets, and the two posts for reports and password resets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Http;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Core.Services.Interfaces
{
    public interface IApplicationService
    {
        Task<ResponseModel<int>> GetRequiredAppVersion();
        Task<ResponseModel<long>> GetLanguageVersion();
        Task<ResponseModel<LanguageDTO>> GetLanguage();
        Task<ResponseModel<UserProfileDTO>> GetUserProfile(Guid userId);
        Task<ResponseModel<List<UserDTO>>> GetAllUsers();
        Task<ResponseModel<List<UserDTO>>> GetTopUsers();
        /// <summary>
        /// Pages of 20 public user sets, newest first; a shorter page is the last.
        /// </summary>
        Task<ResponseModel<List<HttpUserSetModel>>> GetUserSets(int index);
        /// <summary>
        /// value is free text; ApplicationService escapes it before it goes into the query string,
        /// and a null value throws there.
        /// </summary>
        Task<ResponseModel<List<HttpUserSetModel>>> FindUserSets(string value);
        Task<ResponseModel<SetDTO>> GetUserSet(Guid id);
        Task<Result> SendReport(ReportDTO report);
        Task<Result> ResetPassword(EmailModel model);
    }
}
