/*
 * Holds one user's profile, card flag and subscription flag as plain properties.
 */
namespace Sysanix.Models
{
    public class SysanixUser
    {
        public string id { get; set; }
        public string namefirst { get; set; }
        public string namelast { get; set; }
        public string email { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string phone { get; set; }
        public bool iscardonfile { get; set; }
        public bool issubscribed { get; set; }
        /// <summary>
        /// Joins the names with one space; a null part counts as empty, so a missing last name
        /// leaves a trailing space.
        /// </summary>
        public string fullname
        {
            get
            {
                return namefirst + " " + namelast;
            }
        }
    }
}
