/*
 * Posts the edited profile fields to the updateprofile endpoint and returns the status code. A 200
 * reply means the update was accepted, and any other status is handed back unchanged to the
 * caller.
 */
using Sysanix.SysanixAPI;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class UpdateProfile
    {
        private ProfileObject formdata = null;

        public UpdateProfile(ProfileObject formdata)
        {
            this.formdata = formdata;
        }
        public async Task<int> SubmitProfileUpdate()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.PostRequest("updateprofile", "", formdata);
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
