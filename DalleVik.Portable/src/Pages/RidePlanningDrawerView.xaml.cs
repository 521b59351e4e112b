/*
 * Builds a ride-planning drawer on top of TopDrawerView from a RidePlanningDrawerViewModel. The
 * view model's SummaryViewType decides which summary view is used and whether a details section
 * exists. Only the Info and RideArea types get details. The button row is built from the view
 * model's ButtonViewModels, and a cancel button bound to CloseDrawerCommand is always added at the
 * end.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class RidePlanningDrawerView : TopDrawerView
    {
        RidePlanningDrawerViewModel viewModel;
        RidePlanningSummaryViewSelector ridePlanningSummaryViewSelector;

        /// <summary>
        /// Both fields are assigned before LayoutDrawerView runs, so any override it reaches can
        /// read viewModel and the selector.
        /// </summary>
        public RidePlanningDrawerView(RidePlanningDrawerViewModel viewModel)
        {
            this.viewModel = viewModel;
            ridePlanningSummaryViewSelector = new RidePlanningSummaryViewSelector();

            // This must agree with CreateDetails, which returns null for every type except Info
            // and RideArea.
            DetailsAreVisible = viewModel.SummaryViewType == RidePlanningSummaryViewType.Info ||
                viewModel.SummaryViewType == RidePlanningSummaryViewType.RideArea;

            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            var summaryView = ridePlanningSummaryViewSelector.SelectSummaryView(viewModel.SummaryViewType);
            // The summary view binds directly to the drawer's view model, not to a single button's
            // view model.
            summaryView.BindingContext = viewModel;
            return summaryView;
        }

        protected override View CreateDetails()
        {
            if (viewModel.SummaryViewType != RidePlanningSummaryViewType.Info &&
                viewModel.SummaryViewType != RidePlanningSummaryViewType.RideArea)
            {
                return null;
            }

            var detailsViewSelector = new RidePlanningDrawerDetailsViewSelector();
            return detailsViewSelector.GetView(viewModel);
        }

        protected override IEnumerable<View> CreateInternalButtons()
        {
            var buttons = new List<View>();
            foreach (var buttonVm in viewModel.ButtonViewModels)
            {
                // CommandParameter passes the button's own view model to its bound Command, so one
                // command can tell the stops apart.
                var ridePlanningButton = new RidePlanningButton
                {
                    BindingContext = buttonVm,
                    CommandParameter = buttonVm
                };
                ridePlanningButton.SetBinding(RidePlanningButton.TextProperty, nameof(buttonVm.Text));
                ridePlanningButton.SetBinding(RidePlanningButton.StopNumberTextProperty, nameof(buttonVm.StopNumberText));
                ridePlanningButton.SetBinding(RidePlanningButton.ShowStopNumberProperty, nameof(buttonVm.ShowStopNumber));
                ridePlanningButton.SetBinding(RidePlanningButton.CommandProperty, nameof(buttonVm.Command));
                ridePlanningButton.SetBinding(RidePlanningButton.IsDeleteProperty, nameof(buttonVm.IsDelete));
                ridePlanningButton.SetBinding(RidePlanningButton.StopColorProperty, nameof(buttonVm.StopColor));
                ridePlanningButton.Effects.Add(new MaterialThemeLowerCaseButtonTextEffect());
                buttons.Add(ridePlanningButton);
            }

            var cancelButton =new ButtonSecondary();
            // No BindingContext is set here, so this path is resolved against the context the
            // button inherits once it is placed in the drawer.
            cancelButton.SetBinding(ButtonSecondary.CommandProperty, nameof(viewModel.CloseDrawerCommand));
            cancelButton.Effects.Add(new TextAutoFontSizeEffect());
            cancelButton.Effects.Add(new ButtonSecondaryDefaultPaddingEffect());
            cancelButton.Effects.Add(new MaterialThemeLowerCaseButtonTextEffect());
            cancelButton.Text = StringResources.CancelText;

            // The width is capped only on Android, only when there is more than one button, and
            // only for long labels: a six-letter "Cancel" keeps its natural width, while a
            // seven-character translation is held to 70.
            if (Device.RuntimePlatform == Device.Android && buttons.Count > 1 && cancelButton.Text.Length > 6)
            {
                cancelButton.WidthRequest = 70;
            }

            cancelButton.HorizontalOptions = LayoutOptions.Start;

            // Because it is added after the loop, the cancel button is always last in the returned
            // list.
            buttons.Add(cancelButton);

            return buttons;
        }

    }
}
