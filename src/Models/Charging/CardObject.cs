/*
 * Carries the payment method id sent when updating the card on file.
 */
using Sysanix.SysanixAPI;
using Stripe;

namespace Sysanix.Models
{
    public class CardObject
    {
        public string paymentMethodId { get; set; }
    }
}
