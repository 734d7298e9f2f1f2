/*
 * Wraps a single email address as a request body, with an empty constructor for serializers.
 */
namespace Melrivik.Data.Models.Http
{
    public class EmailModel
    {
        public string Email { get; set; }

        public EmailModel()
        {
        }

        public EmailModel(string email)
        {
            Email = email;
        }
    }
}
