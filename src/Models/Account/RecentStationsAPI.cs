/*
 * Fetches the stations the user used recently and parses the JSON reply into RecentStation
 * objects, which also build display strings for ID, city and address. Callers await GetStations
 * and then read status and stations; stations stays null unless a 200 reply with a body arrives.
 */
using Sysanix.SysanixAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class RecentStationsAPI
    {
        public int status { get; set; }
        public List<RecentStation> stations { get; private set; }

        public async Task GetStations()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.GetRequest("recentstations", "");
            status = api.status;
            // Any non-200 status is kept as-is and stations is left untouched.
            if (api.status != 200) { return; }
            // A 200 reply with an empty body is recorded as status 99, so callers can tell it
            // apart from a usable reply.
            if (String.IsNullOrEmpty(api.json)) { status = 99;  return; }
            stations = JsonConvert.DeserializeObject<List<RecentStation>>(api.json);

        }

    }

    public class RecentStation
    {
        public string lastTransactionTime { get; set; }
        public string oAddress1 { get; set; }
        public string oAddress2 { get; set; }
        public string oCity { get; set; }
        public string oState { get; set; }
        public string oZip { get; set; }
        public string sQRCode { get; set; }
        public string displayid
        {
            get
            {
                return "ID: " + sQRCode;
            }
        }
        public string displaycity
        {
            get
            {
                return oCity + ", " + oState;
            }
        }
        public string displayaddress
        {
            get
            {
                // Only a null second line is dropped. An empty string still gives "12 Main St, "
                // with a trailing separator.
                if (oAddress2 == null) { return oAddress1; }
                return oAddress1 + ", " + oAddress2;
            }
        }
    }

}
