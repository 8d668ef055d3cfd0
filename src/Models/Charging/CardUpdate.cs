/*
 * Posts a payment method id to the updatecard endpoint. On status 200 it marks the app's current
 * user as having a card on file and stores that user through SetUser; otherwise it returns the
 * failing status without touching the user.
 */
using Sysanix.SysanixAPI;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class CardUpdate
    {
        private CardObject formdata = null;

        public CardUpdate(CardObject formdata)
        {
            this.formdata = formdata;
        }
        public async Task<int> SubmitToken()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.PostRequest("updatecard", "", formdata);
            if (api.status != 200)
            {
                return api.status;
            }
            else
            {
                SysanixUser user = App._sysanixuser;
                user.iscardonfile = true;
                App.Current.SetUser(user);
                return 200;
            }
        }

    }
}
