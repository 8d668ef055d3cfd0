/*
 * Describes a charging station as returned by the QR code and serial lookups. Computed strings
 * give its ID, rate, city and address for display.
 */
namespace Sysanix.Models
{
    public class SysanixStation
    {
        public string sStatus { get; set; }
        public string sSerialNo { get; set; }
        public string oAddress1 { get; set; }
        public string oAddress2 { get; set; }
        public string oCity { get; set; }
        public string oState { get; set; }
        public string oZip { get; set; }
        public string sQRCode { get; set; }
        public string sRate { get; set; }
        public bool isSubscriptionRequired { get; set; }
        public bool isConnected { get; set; }
        public bool isAvailable { get; set; }
        public string displayid
        {
            get
            {
                return "ID: " + sQRCode;
            }
        }
        public string displayrate
        {
            get
            {
                // sRate is a string shown as given: "0.30" becomes "$0.30/kWh".
                return "$" + sRate + "/kWh";
            }
        }
        public string displaycity
        {
            get
            {
                return oCity + ", " + oState;
            }
        }
        public string displayaddress
        {
            get
            {
                // A null or empty second line is dropped, so "1 Main St" with "" gives "1 Main
                // St".
                if (string.IsNullOrEmpty(oAddress2)) { return oAddress1; }
                return oAddress1 + ", " + oAddress2;
            }
        }
    }
}
