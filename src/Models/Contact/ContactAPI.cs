/*
 * Posts the contact form's subject and message to the contact endpoint and returns the status
 * code. 200 means the message was accepted, and any other status is passed back as received.
 */
using Sysanix.SysanixAPI;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sysanix.Models
{
    public class ContactAPI
    {
        private ContactObject formdata = null;

        public ContactAPI(ContactObject formdata)
        {
            this.formdata = formdata;
        }
        public async Task<int> SubmitForm()
        {
            SwaggerService _api = new SwaggerService();
            SwaggerModel api = await _api.PostRequest("contact", "", formdata);
            if (api.status != 200)
            {
                return api.status; 
            }
            else
            {
                return 200;
            }
        }

    }
}
