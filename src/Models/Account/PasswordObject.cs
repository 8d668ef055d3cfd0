/*
 * Carries the old and new password for a password change.
 */
namespace Sysanix.Models
{
    public class PasswordObject
    {
        public string oldPassword { get; set; }
        public string newPassword { get; set; }
    }
}
