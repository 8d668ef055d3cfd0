/*
 * Mirrors the fields of a charge-start reply: message id, start time and status.
 */
namespace Sysanix.Models
{
    public class ChargeStart
    {
        public string messageId { get; set; }
        public string timeStarted { get; set; }
        public string status { get; set; }
    }
}
