/*
 * Asks the server which station the user is currently on and stores the reply, holding the station
 * serial, in userstation. Status follows the same rule as the other lookups.
 */
using Sysanix.SysanixAPI;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class ChargerCurrent
    {
        public string stationSerial { get; set; }
    }

    public class ChargerCurrentAPI
    {
        private SwaggerService _api = new SwaggerService();

        private int timeout;
        public int status { get; set; }
        /// <summary>
        /// Starts as an empty object, so reading userstation.stationSerial after a failed call
        /// gives null rather than throwing.
        /// </summary>
        public ChargerCurrent userstation { get; private set; } = new ChargerCurrent();

        public ChargerCurrentAPI(int timeout = 0)
        {
            this.timeout = timeout;
        }

        public async Task CurrentCharger()
        {
            SwaggerModel api = await _api.GetRequest("stationuser", "", timeout);
            status = api.status;
            if (api.status != 200) { return; }
            if (String.IsNullOrEmpty(api.json)) { status = 99; return; }
            userstation = JsonConvert.DeserializeObject<ChargerCurrent>(api.json);
        }
    }
}
