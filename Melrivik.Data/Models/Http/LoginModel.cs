/*
 * Login request carrying credentials, a device id, the authorization type and an optional social
 * id.
 */
using static Melrivik.Data.Models.Enums;

namespace Melrivik.Data.Models.Http
{
    public class LoginModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string DeviceId { get; set; }
        public AuthorizationType AuthorizationType { get; set; }
        public string SocialId { get; set; }

        public LoginModel()
        {
        }

        /// <summary>
        /// Defaults to AuthorizationType.Default with no social id, so a plain email-and-password
        /// login passes only the first three arguments.
        /// </summary>
        public LoginModel(string email, string password, string deviceId, AuthorizationType authorizationType = AuthorizationType.Default, string socialId = null)
        {
            Email = email;
            Password = password;
            DeviceId = deviceId;
            AuthorizationType = authorizationType;
            SocialId = socialId;
        }
    }
}
