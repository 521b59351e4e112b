/*
 * Supplies dealer summary and details views to a TopDrawerView, both driven by one
 * DealerDrawerViewModel. The summary receives it as BindingContext here, while DealerDetailsView
 * sets its own.
 */
using System.Reactive.Linq;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.ViewModels;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Services;
using Splat;
using DalleVik.Portable.Controls;
using Acr.UserDialogs;

namespace DalleVik.Portable.Pages
{
    public class DealerDrawerView : TopDrawerView
    {
        private readonly DealerDrawerViewModel viewModel;
        private readonly IMessagingService messagingService;

        public DealerDrawerView(DealerDrawerViewModel viewModel, IMessagingService messagingService)
        {
            this.messagingService = messagingService;
            // Both fields are set before LayoutDrawerView so they are already in place for that
            // call.
            this.viewModel = viewModel;
            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            return new DealerSummaryView() { BindingContext = viewModel };
        }

        protected override View CreateDetails()
        {
            return new DealerDetailsView(viewModel);
        }
    }
}
