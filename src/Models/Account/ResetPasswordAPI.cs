/*
 * Sends the reset token and new password through the service's attach request to the resetpassword
 * endpoint, and returns the status code. 200 signals success, and any other status is handed back
 * unchanged for the caller to report.
 */
using Sysanix.SysanixAPI;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class ResetPasswordAPI
    {
        private ResetPasswordObject formdata = null;

        public ResetPasswordAPI(ResetPasswordObject formdata)
        {
            this.formdata = formdata;
        }
        public async Task<int> ResetPassword()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.AttachRequest("resetpassword", formdata);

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
