/*
 * Wraps the application endpoints as one-line calls. Each method builds a relative URL, placing
 * any id or text in the query string, and hands it to the inherited TryGet or TryPost, which
 * return the typed ResponseModel. The POST methods await their response and pass on only its
 * Result, so a caller of SendReport or ResetPassword learns success or the kind of failure but
 * gets no payload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivik.Core.Services.Interfaces;
using Melrivik.Data.Models.DTO;
using Melrivik.Data.Models.Http;
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Core.Services
{
    // Endpoints (wire format in BaseWebService):
    // GET api/application/getRequiredAppVersion → int; GET api/application/getLanguageVersion?languageId={guid} → long;
    // GET api/application/getLanguage?languageId={guid} → LanguageDTO; GET api/application/getUserProfile?userId={guid}
    // → UserProfileDTO; GET api/application/getAllUsers, GET api/application/getTopUsers → [UserDTO];
    // GET api/application/getUserSets?index={page of 20} and GET api/application/findUserSets?name={url-encoded}
    // → [HttpUserSetModel]; GET api/application/getUserSet?id={guid} → SetDTO;
    // POST api/application/sendReport (ReportDTO) and POST api/application/resetPassword (EmailModel) → Result.
    public class ApplicationService : BaseWebService, IApplicationService
    {
        public Task<ResponseModel<int>> GetRequiredAppVersion() => TryGet<int>("api/application/getRequiredAppVersion");

        /// <summary>
        /// Both language calls take their id from Constants.LANGUAGE_ID rather than from a
        /// parameter, so every call asks for the same language.
        /// </summary>
        public Task<ResponseModel<long>> GetLanguageVersion() => TryGet<long>($"api/application/getLanguageVersion?languageId={Constants.LANGUAGE_ID}");

        public Task<ResponseModel<LanguageDTO>> GetLanguage() => TryGet<LanguageDTO>($"api/application/getLanguage?languageId={Constants.LANGUAGE_ID}");

        /// <summary>
        /// A Guid interpolates in its default hyphenated hex form, which needs no URL escaping;
        /// GetUserSet relies on the same.
        /// </summary>
        public Task<ResponseModel<UserProfileDTO>> GetUserProfile(Guid userId) => TryGet<UserProfileDTO>($"api/application/getUserProfile?userId={userId}");

        public Task<ResponseModel<List<UserDTO>>> GetAllUsers() => TryGet<List<UserDTO>>("api/application/getAllUsers");

        public Task<ResponseModel<List<UserDTO>>> GetTopUsers() => TryGet<List<UserDTO>>("api/application/getTopUsers");

        public Task<ResponseModel<List<HttpUserSetModel>>> GetUserSets(int index) => TryGet<List<HttpUserSetModel>>($"api/application/getUserSets?index={index}");

        /// <summary>
        /// Uri.EscapeDataString turns spaces and reserved characters into percent codes, e.g.
        /// "a&amp;b c" becomes "a%26b%20c", so the text cannot add query parameters; a null value
        /// throws ArgumentNullException before any request is made.
        /// </summary>
        public Task<ResponseModel<List<HttpUserSetModel>>> FindUserSets(string value) => TryGet<List<HttpUserSetModel>>($"api/application/findUserSets?name={Uri.EscapeDataString(value)}");

        public Task<ResponseModel<SetDTO>> GetUserSet(Guid id) => TryGet<SetDTO>($"api/application/getUserSet?id={id}");

        public async Task<Result> SendReport(ReportDTO report) => (await TryPost("api/application/sendReport", report)).Result;

        public async Task<Result> ResetPassword(EmailModel model) => (await TryPost("api/application/resetPassword", model)).Result;
    }
}
