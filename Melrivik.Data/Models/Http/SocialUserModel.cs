/*
 * Identity from a social login: a string id, a name and an email.
 */
namespace Melrivik.Data.Models.Http
{
    public class SocialUserModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }
}
