/*
 * Holds one help entry: a question and its answer text.
 */
namespace Sysanix.Help
{
    public class HelpItem 
    {
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
