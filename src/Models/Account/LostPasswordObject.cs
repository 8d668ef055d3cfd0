/*
 * Carries the email address submitted with a lost-password request.
 */
namespace Sysanix.Models
{
    public class LostPasswordObject
    {
        public string email { get; set; }
    }
}
