/*
 * Builds the list of card expiry years offered for selection, as strings, starting from the
 * current local year.
 */
using System;
using System.Collections.Generic;

namespace Sysanix.Models
{
    public class CardYearList
    {
        public List<string> years { get; private set; } = new List<string>();

        public CardYearList()
        {
            CreateYearList();
        }

        private void CreateYearList()
        {
            // The year is read once. If now falls in year Y, the list runs Y, Y+1 and so on up to
            // Y+7, giving eight strings in ascending order.
            DateTime now = DateTime.Now;
            years.Add(now.Year.ToString());
            years.Add(now.AddYears(1).Year.ToString());
            years.Add(now.AddYears(2).Year.ToString());
            years.Add(now.AddYears(3).Year.ToString());
            years.Add(now.AddYears(4).Year.ToString());
            years.Add(now.AddYears(5).Year.ToString());
            years.Add(now.AddYears(6).Year.ToString());
            years.Add(now.AddYears(7).Year.ToString());
        }

    }
}
