/*
 * Wraps a single token string as its only field.
 */
namespace Sysanix.Models
{
    public class SysanixKeys
    {
        public string token { get; set; }
    }
}
