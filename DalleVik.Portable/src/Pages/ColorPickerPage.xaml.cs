/*
 * Code-behind for a PageBase-derived page whose constructor just builds the controls declared in
 * its XAML.
 */
using DalleVik.Portable.Controls;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.ViewModels;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPickerPage : PageBase
    {
        public ColorPickerPage()
        {
            // Must run before any named XAML element is used; the attribute makes this load
            // precompiled markup.
            InitializeComponent();
        }
    }
}
