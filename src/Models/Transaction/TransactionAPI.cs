/*
 * Fetches the user's recent transactions and parses them into Transaction objects. Their
 * properties turn the raw timestamps, energy and amount into display text. GetTransactions leaves
 * transactions null on any status other than 200 and sets status 99 for an empty body. The date
 * properties parse tTimeDate each time they are read, so a null or malformed timestamp throws when
 * displayed rather than when loaded.
 */
using Sysanix.SysanixAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class TransactionAPI
    {
        public int status { get; set; }
        public List<Transaction> transactions { get; private set; }

        public async Task GetTransactions()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.GetRequest("recenttransactions", "");
            status = api.status;
            if (api.status != 200) { return; }
            if (String.IsNullOrEmpty(api.json)) { status = 99;  return; }
            transactions = JsonConvert.DeserializeObject<List<Transaction>>(api.json);
        }

    }

    public class Transaction
    {
        public string tTimeDate { get; set; }
        public string date
        {
            get
            {
                // Parses with the current culture and formats as abbreviated month, unpadded day
                // and four-digit year.
                return DateTime.Parse(tTimeDate).ToString("MMM d, yyyy");
            }
        }
        public string dateshort
        {
            get
            {
                // Numeric short form with an unpadded month and day and a two-digit year.
                return DateTime.Parse(tTimeDate).ToString("M/d/yy");
            }
        }
        public string datetime
        {
            get
            {
                // Same date form, followed after a slash by the 12-hour time with AM or PM.
                return DateTime.Parse(tTimeDate).ToString("MMM d, yyyy / h:mm tt");
            }
        }
        public double tkWh { get; set; }
        public string kwh
        {
            get
            {
                return Math.Round(tkWh, 1) + " kWh";
            }
        }
        public string kwhdigit
        {
            get
            {
                // Same rounding as kwh without the unit: 7.26 gives "7.3".
                return Math.Round(tkWh, 1).ToString();
            }
        }
        public double tAmount { get; set; }
        public string amount
        {
            get
            {
                // Always shows two decimals: 12.5 gives "$12.50".
                return "$" + Math.Round(tAmount, 2).ToString("0.00");
            }
        }
        public string tConnect { get; set; }
        public string tDisconnect { get; set; }
        public string durationhours
        {
            get
            {
                // Either timestamp missing shows "--" instead of parsing.
                if (string.IsNullOrEmpty(tConnect) || string.IsNullOrEmpty(tDisconnect) ) { return "--"; }
                TimeSpan duration = DateTime.Parse(tDisconnect) - DateTime.Parse(tConnect);
                // Whole hours come from TotalHours, so spans past a day keep counting: 26 hours 5
                // minutes gives "26:05".
                return ((int)duration.TotalHours).ToString() + ":" + duration.Minutes.ToString("00");
            }
        }
        public string durationmin
        {
            get
            {
                if (string.IsNullOrEmpty(tConnect) || string.IsNullOrEmpty(tDisconnect)) { return "--"; }
                TimeSpan duration = DateTime.Parse(tDisconnect) - DateTime.Parse(tConnect);
                // Under an hour shows minutes only, e.g. 45 minutes gives "45 min". From 60
                // minutes on it switches to the hours:minutes form, so 90 minutes gives "1:30".
                if (duration.TotalMinutes < 60)
                {
                    return duration.Minutes.ToString() + " min";
                }
                else
                {
                    return ((int)duration.TotalHours).ToString() + ":" + duration.Minutes.ToString("00");
                }
            }
        }
        public string duration { get; set; }
    }
}
