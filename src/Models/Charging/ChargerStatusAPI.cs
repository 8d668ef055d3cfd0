/*
 * Polls the charging progress of one station by serial number and exposes it as a ChargerStatus.
 * Its display properties format energy, cost, rate and ID for the screen. After awaiting
 * ChargeStatus, status is 200 with fresh progress, 99 for an empty body, or the server's code with
 * progress unchanged.
 */
using Sysanix.SysanixAPI;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class ChargerStatus
    {
        public double kwh { get; set; }
        public string displaykwh
        {
            get
            {
                // Rounds to one decimal, so 12.36 shows as "12.4 kWh". A whole number prints
                // without a decimal, e.g. "12 kWh".
                return Math.Round(kwh, 1) + " kWh";
            }
        }
        public int chargingTimeTotalMinutes { get; set; }
        public int chargingTimeTotalSeconds { get; set; }
        public double cost { get; set; }
        public string displaycost
        {
            get
            {
                // Always shows two decimals: a cost of 3.5 gives "$3.50".
                return "$" + Math.Round(cost, 2).ToString("0.00");
            }
        }
        public double rate { get; set; }
        public string qrCode { get; set; }
        public string displayid
        {
            get
            {
                return "ID: " + qrCode;
            }
        }
        public string displayrate
        {
            get
            {
                // The rate is not rounded: 0.25 gives "$0.25/kWh".
                return "$" + rate.ToString() + "/kWh";
            }
        }
        public string status { get; set; }
    }

    public class ChargerStatusAPI
    {
        private SwaggerService _api = new SwaggerService();
        private string serialno;
        private int timeout;

        public int status { get; set; }
        /// <summary>
        /// Starts as an empty status, so the display properties have an object to read before the
        /// first poll.
        /// </summary>
        public ChargerStatus progress { get; private set; } = new ChargerStatus();

        public ChargerStatusAPI(string serialno, int timeout = 0)
        {
            this.serialno = serialno;
            this.timeout = timeout;
        }

        public async Task ChargeStatus()
        {
            // Passes the serial followed by /progress as the second argument; serial ABC sends
            // "ABC/progress".
            SwaggerModel api = await _api.GetRequest("chargestatus", serialno + "/progress", timeout);
            status = api.status;
            if (api.status != 200) { return; }
            if (String.IsNullOrEmpty(api.json)) { status = 99; return; }
            progress = JsonConvert.DeserializeObject<ChargerStatus>(api.json);
        }
    }
}
