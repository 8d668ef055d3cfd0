/*
 * Keeps the two-letter postal codes of the 50 US states and the District of Columbia, ordered by
 * their full names.
 */
using System.Collections.Generic;

namespace Sysanix.Models
{
    public class StateList
    {
        public List<string> states { get; private set; } = new List<string>
        {
            "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "DC", "FL", "GA", "HI", "ID", "IL", "IN", "IA", "KS",
            "KY", "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM", "NY", "NC",
            "ND", "OH", "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA", "WV", "WI", "WY"
        };
    }
}
