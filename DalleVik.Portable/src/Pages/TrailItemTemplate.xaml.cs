/*
 * Grid whose layout lives in XAML compiled at build time; its constructor only loads that markup.
 */
using DalleVik.Portable.Converters;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrailItemTemplate : Grid
    {
        public TrailItemTemplate()
        {
            // Builds the children declared in XAML; without this call the Grid stays empty.
            InitializeComponent();
        }
    }
}
