/*
 * Deletes an RFID entry by id on the server. Only on status 200 does it rebuild the app's cached
 * RFID list without that id and store it through SetRFIDlist.
 */
using Sysanix.SysanixAPI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class DeleteRFIDapi
    {
        private string rfidid = null;

        public DeleteRFIDapi(string rfidid)
        {
            this.rfidid = rfidid;
        }
        public async Task<int> DeleteRFID()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.DeleteRequest("deleterfid", rfidid);
            if (api.status != 200)
            {
                return api.status;
            }
            else
            {
                // Copies every cached entry whose id differs, so all entries sharing the deleted
                // id are dropped and the rest keep their order.
                List<RFIDObject> holder = new List<RFIDObject>();
                foreach (RFIDObject item in App._rfidlist)
                {
                    if (item.id != rfidid) { holder.Add(item); }
                }
                App.Current.SetRFIDlist(holder);

                return 200;
            }
        }

    }
}
