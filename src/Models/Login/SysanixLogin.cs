/*
 * Submits the login form through the service's dedicated login request and returns its status code
 * as-is. The reply body is not handled here.
 */
using Sysanix.SysanixAPI;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class SysanixLogin
    {
        private LoginObject formdata = null;

        public SysanixLogin(LoginObject formdata)
        {
            this.formdata = formdata;
        }
        public async Task<int> SubmitLogin()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.LoginRequest(formdata);
            return api.status;
        }

    }
}
