/*
 * Posts the old and new password to the updatepassword endpoint and returns the status code. A 200
 * reply means the change was accepted, and any other status is passed back unchanged to the
 * caller.
 */
using Sysanix.SysanixAPI;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class UpdatePassword
    {
        private PasswordObject formdata = null;

        public UpdatePassword(PasswordObject formdata)
        {
            this.formdata = formdata;
        }
        public async Task<int> SubmitPasswordUpdate()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.PostRequest("updatepassword", "", formdata);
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
