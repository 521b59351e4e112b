/*
 * Page for shared items: the injected SharePageModel is the binding context, the back button runs
 * its BackCommand, and picking a row hands that Share to the model to show on the map.
 */
using System.Collections.ObjectModel;
using Rg.Plugins.Popup.Services;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SharePage : PageBase
    {
        private ObservableCollection<string> items;
        private readonly SharePageModel pageModel;

        public ObservableCollection<string> Items
        {
            get => items;
            set
            {
                // Assigning the same collection instance returns early, so no change notification
                // is raised.
                if (Equals(Items, value))
                {
                    return;
                }

                items = value;
                OnPropertyChanged();
            }
        }

        public SharePage(SharePageModel pageModel)
        {
            InitializeComponent();

            // The back button's command path below resolves against the page model, not the page.
            BindingContext = this.pageModel = pageModel;

            backButton.SetBinding(MenuItem.CommandProperty, nameof(pageModel.BackCommand));

            Title = StringResources.SideDrawerPageListItemSharedItems.SkuCasing();

            placeholderImage.ColorableImageSource = new ColorableImageSource("Share.png");
        }

        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
            // Clearing the selection raises this handler again with null; the type test skips that
            // call and any non-Share item.
            if (e.SelectedItem is Share shared)
            {
                pageModel.ShowShareOnMap(shared).Forget();
            }
        }
    }
}
