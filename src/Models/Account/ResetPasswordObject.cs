/*
 * Carries the reset token and the new password for a password reset.
 */
namespace Sysanix.Models
{
    public class ResetPasswordObject
    {
        public string token { get; set; }
        public string newPassword { get; set; }
    }
}
