/*
 * Fetches totals of energy, charging hours and cost over a number of days and exposes them with
 * display strings. The day count is stored as text and passed as the request's second argument;
 * the default of 0 sends "0". Status follows the usual rule: 200 with summary set, 99 for an empty
 * body, otherwise the server's code with summary unchanged.
 */
using Sysanix.SysanixAPI;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class TransactionSummaryAPI
    {

        public int status { get; set; }
        public string days { get; set; }
        public TransactionSummary summary { get; private set; }

        public TransactionSummaryAPI(int days = 0)
        {
            this.days = days.ToString();
        }

        public async Task GetSummary()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.GetRequest("transactionsummary", days);
            status = api.status;
            if (api.status != 200) { return; }
            if (String.IsNullOrEmpty(api.json)) { status = 99; return; }
            summary = JsonConvert.DeserializeObject<TransactionSummary>(api.json);
        }


    }

    public class TransactionSummary {
        public double totalKwh { get; set; }
        public int totalHoursCharging { get; set; }
        public double totalCost { get; set; }
        public string kwh
        {
            get
            {
                // Rounds to one decimal: 12.34 gives "12.3 kWh".
                return Math.Round(totalKwh, 1) + " kWh";
            }
        }
        public string hours
        {
            get
            {
                // Hours are a whole number from the server, e.g. 5 gives "5 hrs".
                return totalHoursCharging.ToString() + " hrs";
            }
        }
        public string amount
        {
            get
            {
                // Always shows two decimals: 40 gives "$40.00".
                return "$" + Math.Round(totalCost, 2).ToString("0.00");
            }
        }
    }
}
