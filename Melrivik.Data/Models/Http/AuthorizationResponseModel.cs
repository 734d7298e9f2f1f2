/*
 * Public fields named after the snake_case keys of an OAuth 2.0 token response, so a deserializer
 * can bind them by name.
 */
namespace Melrivik.Data.Models.Http
{
    public class AuthorizationResponseModel
    {
        public string error;
        public string error_description;
        public string access_token;
        public string refresh_token;
    }
}
