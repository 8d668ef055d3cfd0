/*
 * Loads the current user's RFID entries, keeps those not marked DISABLED, and stores the result
 * both in rfidlist and in the app through SetRFIDlist. The request path is the user's id followed
 * by /rfid, so App._sysanixuser must already be set.
 */
using Sysanix.SysanixAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class GetRFIDsAPI
    {
        private int timeout;
        public int status { get; set; }
        public List<RFIDObject> rfidlist { get; private set; }

        public GetRFIDsAPI(int timeout = 0 )
        {
            this.timeout = timeout;
        }

        public async Task GetRFIDs()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.GetRequest("getrfids", App._sysanixuser.id + "/rfid", timeout);
            status = api.status;
            if (api.status != 200) { return; }
            if (String.IsNullOrEmpty(api.json)) { status = 99; return; }
            List<RFIDObject> holder = JsonConvert.DeserializeObject<List<RFIDObject>>(api.json);
            rfidlist = new List<RFIDObject>();
            // A JSON null body deserializes to null. rfidlist then stays an empty list, and that
            // empty list still replaces the app's cached list.
            if (holder != null)
            {
                foreach (RFIDObject item in holder)
                {
                    // The comparison is exact and case-sensitive, so entries with "disabled" in
                    // lower case or a null status are kept.
                    if (item.itemStatus != "DISABLED") { rfidlist.Add(item); }
                }

            }
            App.Current.SetRFIDlist(rfidlist);

        }
    }

    public class RFIDObject
    {
        public string id { get; set; }
        public string rawrfid { get; set; }
        public string itemStatus { get; set; }
    }


}
