/*
 * Holds the integer amount that a fund request submits.
 */
namespace Sysanix.Models
{
    public class CardFundObject
    {
        public int amount { get; set; }
        public CardFundObject()
        {
        }
    }
}
