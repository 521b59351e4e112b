/*
 * Supplies collection-specific summary and details views to a TopDrawerView, handing each one the
 * same view model both as a constructor argument and as its BindingContext.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Models;
using System.Reactive.Linq;
using DalleVik.Portable.Controls;

namespace DalleVik.Portable.Pages
{
    public class CollectionDrawerView : TopDrawerView
    {
        CollectionDrawerViewModel viewModel;

        public CollectionDrawerView(CollectionDrawerViewModel viewModel)
        {
            // Assigned before LayoutDrawerView so the view model is already set by the time that
            // call runs.
            this.viewModel = viewModel;
            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            return new CollectionSummaryView(viewModel) { BindingContext = viewModel };
        }

        protected override View CreateDetails()
        {
            return new CollectionDetailsView(viewModel) { BindingContext = viewModel };
        }
    }
}
