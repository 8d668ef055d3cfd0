/*
 * Groups help questions under a named, colored category. The object is itself a list filled with a
 * copy of the items, while Items keeps the caller's own list, and ToString gives the name.
 */
using System.Collections.Generic;


namespace Sysanix.Help
{
    public class HelpCategory: List<HelpItem>
    {
        public string CategoryName { get; private set; }
        public List<HelpItem> Items { get; private set; }
        public string bgcolor { get; private set; }

        public HelpCategory(string categoryname, string barcolor, List<HelpItem> items): base(items)
        {
            CategoryName = categoryname;
            Items = items;
            bgcolor = barcolor;
        }
        public override string ToString()
        {
            return CategoryName;
        }
    }
}
