/*
 * Asks the server to stop the user's subscription. Only on status 200 does it clear the subscribed
 * flag on the app's current user and store that user back through SetUser. Any other status passes
 * straight through.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Sysanix.SysanixAPI;

namespace Sysanix.Models
{
    public class SubscriptionStopAPI
    {
        public async Task<int> StopSubscription()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.PostRequest("subscriptionstop", "", null);
            if (api.status != 200)
            {
                return api.status;
            }
            else
            {
                SysanixUser user = App._sysanixuser;
                user.issubscribed = false;
                App.Current.SetUser(user);
                return 200;
            }
        }
    }
}
