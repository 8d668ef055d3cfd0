/*
 * Posts to the logout endpoint with no body and discards the reply, so callers get no status back.
 */
using Sysanix.SysanixAPI;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Sysanix.Models
{
    public class SysanixLogoutToken
    {
        public async Task SubmitLogout()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.PostRequest("logout", "", null);
        }

    }
}
