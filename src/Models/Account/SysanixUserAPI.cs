/*
 * Loads the signed-in user's record, passing the optional timeout through to the request, and
 * deserializes it into user. After awaiting GetUser, status 200 means user is set, 99 means an
 * empty body, and anything else is the server's own status.
 */
using Sysanix.SysanixAPI;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class SysanixUserAPI
    {
        private int timeout;
        public int status { get; set; }
        public SysanixUser user { get; private set; }

        public SysanixUserAPI(int timeout = 0)
        {
            this.timeout = timeout;
        }

        public async Task GetUser()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.GetRequest("getuser", "", timeout);
            status = api.status;
            if (status != 200) { return; }
            if (String.IsNullOrEmpty(api.json)) { status = 99; return; }
            user = JsonConvert.DeserializeObject<SysanixUser>(api.json);

        }

    }
}
