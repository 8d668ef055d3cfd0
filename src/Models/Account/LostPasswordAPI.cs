/*
 * Sends the lost-password form, which holds an email, through the service's attach request to the
 * lostpassword endpoint, and returns the resulting status code. 200 means success, and any other
 * status comes straight back to the caller.
 */
using Sysanix.SysanixAPI;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class LostPasswordAPI
    {
        private LostPasswordObject formdata = null;

        public LostPasswordAPI(LostPasswordObject formdata)
        {
            this.formdata = formdata;
        }
        public async Task<int> SubmitLostPassword()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.AttachRequest("lostpassword", formdata);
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
