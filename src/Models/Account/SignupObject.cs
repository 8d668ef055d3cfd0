/*
 * Holds the fields a new account is created from (password, name, address, phone and email), which
 * SysanixSignup sends to the newuser endpoint.
 */
namespace Sysanix.Models
{
    public class SignupObject
    {
        public string upassword { get; set; }
        public string unamefirst { get; set; }
        public string unamelast { get; set; }
        public string uaddress1 { get; set; }
        public string uaddress2 { get; set; }
        public string ucity { get; set; }
        public string ustate { get; set; }
        public string uzip { get; set; }
        public string uphone { get; set; }
        public string uemail { get; set; }
    }
}
