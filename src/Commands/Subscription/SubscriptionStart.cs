/*
 * Asks the server to start the user's subscription. Only on status 200 does it mark the app's
 * current user as subscribed and store that user back through SetUser. Any other status is
 * returned unchanged.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Sysanix.SysanixAPI;

namespace Sysanix.Models
{
    public class SubscriptionStartAPI
    {
        public async Task<int> StartSubscription()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.PostRequest("subscriptionstart", "", null);
            if (api.status != 200)
            {
                return api.status;
            }
            else
            {
                SysanixUser user = App._sysanixuser;
                user.issubscribed = true;
                App.Current.SetUser(user);
                return 200;
            }
        }
    }
}
