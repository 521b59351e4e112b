/*
 * Code-behind for a XAML page whose only logic passes each list view selection to the bound page
 * model's option command.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.I18n;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelmetBehaviorPage : PageBase
    {
        public HelmetBehaviorPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast needs BindingContext to be a HelmetBehaviorPageModel; any other type throws
        /// InvalidCastException.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((HelmetBehaviorPageModel)BindingContext).SelectOptionCommand.Execute(listView.SelectedItem);
        }
    }
}
