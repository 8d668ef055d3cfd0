/*
 * Wraps one help category so a view can bind to it as a property.
 */
namespace Sysanix.Help
{
    public class HelpCategoryViewModel
    {
        public HelpCategory HelpCategory { get; set; }

        public HelpCategoryViewModel(HelpCategory helpcategory)
        {
            this.HelpCategory = helpcategory;
        }
    }
}
