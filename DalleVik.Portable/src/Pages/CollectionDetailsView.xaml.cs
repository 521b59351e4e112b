/*
 * Shows a collection's items in a list bound to a drawer view model, sizing the list from the item
 * count. A reset message re-binds the same view model and recomputes that height on the UI thread.
 * Tapping an item clears the selection and asks the view model to focus on it.
 */
using System.Linq;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CollectionDetailsView : StackLayout
	{
        private const int EntityTypeIconHeight = 50;
        private const int MainGridPadding = 5;
        private CollectionDrawerViewModel viewModel;
        private IEventHub eventHub;

        public CollectionDetailsView(CollectionDrawerViewModel viewModel)
		{
			InitializeComponent();
			BindingContext = this.viewModel = viewModel;
            CalculateDrawerHeight();
			eventHub = AppIoC.Resolve<IEventHub>();
            eventHub.SubscribeOnUiThread<CollectionResetMessage>(msg =>
            {
                BindingContext = this.viewModel;
                CalculateDrawerHeight();
            });
        }

        private void CalculateDrawerHeight()
        {
            if (viewModel?.Collection?.Items != null)
            {
                // Each row is 5*2+50 = 60 units tall, so 4 items request 240.
                var itemHeight = MainGridPadding * 2 + EntityTypeIconHeight;
                collectionItemList.HeightRequest = viewModel.Collection.Items.Count() * itemHeight;
            }
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            collectionItemList.SelectedItem = null;
	        // Clearing the selection above raises this handler again with a null item, which this
	        // check skips.
	        if (e.SelectedItem is CollectionItemViewModel collectionItemViewModel)
	        {
		        viewModel.FocusOnCollectionItem(collectionItemViewModel).Forget();
	        }
	    }
    }
}
