/*
 * Request body that pairs the current password with the new one. The empty constructor lets
 * serializers create it before setting properties.
 */
namespace Melrivik.Data.Models.Http
{
    public class ChangePasswordModel
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }

        public ChangePasswordModel()
        {
        }

        public ChangePasswordModel(string oldPassword, string newPassword)
        {
            OldPassword = oldPassword;
            NewPassword = newPassword;
        }
    }
}
