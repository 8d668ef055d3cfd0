/*
 * Looks up a station by its serial number, with an optional timeout, and parses the reply into
 * station. After awaiting SubmitSerialNo, status is 200 with station set, 99 for an empty body, or
 * the server's code with station left unchanged.
 */
using Sysanix.SysanixAPI;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class SysanixStationSerialAPI
    {
        private string serialno;
        private int timeout;

        public int status { get; set; }
        public SysanixStation station { get; private set; }

        public SysanixStationSerialAPI(string serialno, int timeout = 0)
        {
            this.serialno = serialno;
            this.timeout = timeout;
        }

        public async Task SubmitSerialNo()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.GetRequest("stationserial", serialno, timeout);
            status = api.status;
            if (api.status != 200) { return; }
            if (String.IsNullOrEmpty(api.json)) { status = 99; return; }
            station = JsonConvert.DeserializeObject<SysanixStation>(api.json);
        }

    }
}
