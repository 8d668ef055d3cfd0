/*
 * Carries the email and password submitted to log in.
 */
namespace Sysanix.Models
{
    public class LoginObject
    {
        public string email { get; set; }
        public string password { get; set; }
    }
}
