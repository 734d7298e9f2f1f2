/*
 * Request body with a username, email and password. Unlike RegisterModel, it has only the
 * three-argument constructor and no parameterless one.
 */
namespace Melrivik.Data.Models.Http
{
    public class ConfigureAccountModel
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }

        public ConfigureAccountModel(string username, string email, string password)
        {
            Username = username;
            Email = email;
            Password = password;
        }
    }
}
