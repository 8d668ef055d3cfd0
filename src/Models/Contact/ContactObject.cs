/*
 * Carries the subject and message of a contact form.
 */
namespace Sysanix.Models
{
    public class ContactObject
    {
        public string subject { get; set; }
        public string message { get; set; }
    }
}
