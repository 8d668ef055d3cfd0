/*
 * Subclasses Entry without adding any behavior; its constructor is empty.
 */
using Xamarin.Forms;

namespace Sysanix.Controls
{
    public class BorderlessEntry : Entry
    {
		public BorderlessEntry()
		{
		}
	}
}
