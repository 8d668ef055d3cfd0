/*
 * Submits the signup form through the service's attach request to the newuser endpoint and returns
 * the status code. 200 means the account request succeeded, and any other status is passed back as
 * received.
 */
using Sysanix.SysanixAPI;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class SysanixSignup
    {
        private SignupObject formdata = null;

        public SysanixSignup(SignupObject formdata)
        {
            this.formdata = formdata;
        }
        public async Task<int> SubmitSignup()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.AttachRequest("newuser", formdata);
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
