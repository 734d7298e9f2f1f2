namespace Melrivik.Data.Models.Http
{
    /// <summary>
    /// Registration request; the empty constructor allows deserialization.
    /// </summary>
    public class RegisterModel
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }

        public RegisterModel()
        {
        }

        public RegisterModel(string username, string email, string password)
        {
            Username = username;
            Email = email;
            Password = password;
        }
    }
}
