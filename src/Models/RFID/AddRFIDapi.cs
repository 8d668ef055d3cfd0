/*
 * Registers an RFID value by posting to the addrfid endpoint, with the value as the second
 * argument. It returns 200 on success or the server's status otherwise.
 */
using Sysanix.SysanixAPI;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class AddRFIDapi
    {
        private string rfid = null;

        public AddRFIDapi(string rfid)
        {
            this.rfid = rfid;
        }
        public async Task<int> SubmitRFID()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.PostRequest("addrfid", rfid, null);
            if (api.status != 200)
            {
                return api.status;
            }
            else
            {
                return 200;
            }
        }
    }
}
