/*
 * Looks up a station by its scanned QR code, with an optional timeout, and parses the reply into
 * station. After awaiting SubmitQRcode, status is 200 with station set, 99 for an empty body, or
 * the server's code with station unchanged.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Sysanix.SysanixAPI;

namespace Sysanix.Models
{
    public class SysanixStationAPI
    {
        private string qrcode;
        private int timeout;

        public int status { get; set; }
        public SysanixStation station { get; private set; }

        public SysanixStationAPI(string qrcode, int timeout = 0)
        {
            this.qrcode = qrcode;
            this.timeout = timeout;
        }

        public async Task SubmitQRcode()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.GetRequest("station", qrcode, timeout);
            status = api.status;
            if (api.status != 200) { return; }
            if (String.IsNullOrEmpty(api.json)) { status = 99; return; }
            station = JsonConvert.DeserializeObject<SysanixStation>(api.json);
        }

    }
}
