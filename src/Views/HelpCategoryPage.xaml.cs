/*
 * Code-behind that binds a view model built from the given help category and, on each size change,
 * shrinks the title label for short screens.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Sysanix.Help;


namespace Sysanix.Views
{
  [QueryProperty("Category", "cat")]
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class HelpCategoryPage : ContentPage
  {
    public HelpCategoryPage(HelpCategory helpCategory)
    {
      InitializeComponent();

      this.SizeChanged += ScreenSizeChanged;

      this.BindingContext = new HelpCategoryViewModel(helpCategory);
    }

    private void ScreenSizeChanged(object sender, EventArgs e)
    {
      if (this.Height <= ScreenSizes.iPhoneSE)
      {
        pagetitle.FontSize = 24;
        // Thickness is a struct, so the padding is copied, edited, then reassigned; editing the
        // copy alone would leave the label unchanged.
        var padding = pagetitle.Padding;
        padding.Top = 25;
        padding.Bottom = 15;

        pagetitle.Padding = padding;
      }
    }
  }
}
