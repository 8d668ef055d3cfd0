/*
 * Starts and stops charging on one station, named by its serial number, through one service
 * instance shared by both calls. StartCharge keeps the status and, on a 200 reply with a body, the
 * parsed start reply in charger. StopCharge only records and returns the status.
 */
using Sysanix.SysanixAPI;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class ChargerAPImodel
    {
        public string messageId { get; set; }
        public string timeStarted { get; set; }
        public string status { get; set; }
    }

    public class ChargerAPI
    {
        private SwaggerService _api = new SwaggerService();
        private string serialno;

        public int status { get; set; }
        public ChargerAPImodel charger { get; private set; }

        public ChargerAPI(string serialno)
        {
            this.serialno = serialno;
        }

        public async Task StartCharge()
        {
            SwaggerModel api = await _api.PostRequest("chargestart", serialno, null);
            status = api.status;
            if (api.status != 200) { return; }
            // An empty 200 reply becomes status 99, and charger keeps whatever value it had
            // before.
            if (String.IsNullOrEmpty(api.json)) { status = 99; return; }
            charger = JsonConvert.DeserializeObject<ChargerAPImodel>(api.json);
        }

        public async Task<int> StopCharge()
        {
            SwaggerModel api = await _api.PostRequest("chargestop", serialno, null);
            status = api.status;
            return status;
        }
    }
}
