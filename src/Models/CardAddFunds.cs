/*
 * Posts a fund request's amount to the "addfunds" endpoint and returns the HTTP status. The form
 * object is captured at construction and read only when SubmitFundRequest runs.
 */
using System;
using Sysanix.SysanixAPI;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;


namespace Sysanix.Models
{
    public class CardAddFunds
    {
        private CardFundObject formdata;

        public CardAddFunds(CardFundObject formdata)
        {
            this.formdata = formdata;
        }

        public async Task<int> SubmitFundRequest()
        {
            var swagger = new SwaggerService();

            // The integer amount goes out as its decimal string, so 500 becomes "500".
            var response = await swagger.PostRequest("addfunds", formdata.amount.ToString(), null, 0);

            if (response.status != 200)
            {
                return response.status;
            }

            return 200; //200 is good retturn
        }


    }
}
