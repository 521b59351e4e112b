/*
 * Builds the top drawer for an event: a summary view, a details stack and a row of action buttons,
 * all bound to one EventDrawerViewModel. The base buttons are kept, with the Save button's
 * visibility tied to IsSaveable, and a favorite toggle button is placed in front of them.
 */
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class EventDrawerView : TopDrawerView
    {
        private EventDrawerViewModel viewModel;

        public EventDrawerView(EventDrawerViewModel viewModel)
        {
            // Assigned before LayoutDrawerView so that the Create overrides, if they are called
            // during layout, bind to this model rather than to null.
            this.viewModel = viewModel;
            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            return new EventSummaryView
            {
                BindingContext = viewModel,
            };
        }

        protected override View CreateDetails()
        {
            return new StackLayout
            {
                BindingContext = viewModel,
                Children =
                {
                    new BorderLine(),
                    new EventDetailsView
                    {
                        BindingContext = viewModel,
                        Margin = new Thickness(left: 15, top: 5, right: 15, bottom: 5)
                    },
                    new CollectionDetailsView(viewModel)
                }
            };
        }

        protected override IEnumerable<View> CreateExternalButtons()
        {
            // Copied into a list so that the favorite button can be inserted at index 0 below.
            var buttons = base.CreateExternalButtons().ToList();

            foreach (var button in buttons)
            {
                var entityButton = button as EntityActionButton;
                // The Save button is found by comparing its text with the resource string, not by
                // its type.
                if (entityButton.Text == StringResources.SaveText)
                {
                    entityButton.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.IsSaveable));
                }
            }

            // Put the Favorite button at the beginning of the list
            var favoriteButton = new EntityActionToggleButton
            {
                HeightRequest = 30,
            };
            // The converter turns the IsFavorited flag into the button's image, and IsToggled
            // below is bound to the same flag, so the icon and the toggle state stay in step.
            favoriteButton.SetBinding(Button.ImageSourceProperty, new Binding(nameof(viewModel.IsFavorited), converter: new FavoritedImageSourceConverter()));
            favoriteButton.SetBinding(Button.CommandProperty, nameof(viewModel.ToggleFavoriteCommand));
            favoriteButton.SetBinding(VisualElement.IsVisibleProperty, nameof(viewModel.IsFavoritable));
            favoriteButton.SetBinding(ToggleButtonPrimary.IsToggledProperty, nameof(viewModel.IsFavorited));
            buttons.Insert(0, favoriteButton);

            return buttons;
        }
    }
}
