/*
 * Fetches the account balance from the "accountbalance" endpoint and deserializes it into a cents
 * amount with a dollar string. Callers await GetBalance, then check status before reading balance,
 * which is only set when status is 200 and a body arrived.
 */
using System;
using Sysanix.SysanixAPI;
using Newtonsoft.Json;

namespace Sysanix.Models
{
    public class AccountBalanceAPI
    {
        public int status { get; set; }
        public AccountBalanceObject balance { get; private set; }

        public AccountBalanceAPI()
        {
        }

        public async System.Threading.Tasks.Task GetBalance()
        {
            //init the account balance
            var swagger = new SwaggerService();

            var response = await swagger.GetRequest("accountbalance", "", 0);

            status = response.status;

            // On failure balance is not assigned, so it keeps its previous value, or null on the
            // first call.
            if (response.status != 200)
            {
                return;
            }

            if (string.IsNullOrEmpty(response.json))
            {
                status = 99; //custom response
                return;
            }

            balance = JsonConvert.DeserializeObject<AccountBalanceObject>(response.json);

        }

    }

    public class AccountBalanceObject
    {
        public int amount { get; set; }
        public string dollars { get {

                // Dividing by 100.0 keeps the cents, so amount 1234 gives "$12.34", not the
                // "$12.00" that integer division would give.
                double amt = amount / 100.0d;

                return "$" + amt.ToString("0.00");

            } }

    }

}
