/*
 * Builds the collapsed dealer header in code: a title row with the dealer name in title case, and
 * a contact row with save, address and phone entries. It takes no view model, so every binding
 * resolves against whatever BindingContext the caller sets, expected to be a
 * DealerDrawerViewModel. Constructing it also records an analytics screen tag.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.ViewModels;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Converters;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class DealerSummaryView : StackLayout
    {
        public DealerSummaryView()
        {
            const int horizontalMargins = 15;
            BackgroundColor = ColorPalette.LightGray;
            // The same value serves as the spacing between header and contact row and as the
            // contact row's side margins.
            Spacing = horizontalMargins;

            var headerView = new TopDrawerTitleView
            {
                MoreMenuVisible = false,
                SubtextVisible = false
            };
            headerView.SetBinding(TopDrawerTitleView.TextProperty,
                                  nameof(DealerDrawerViewModel.CurrentDealer) + "." + nameof(Dealer.Name),
                                  converter: new StringToTitleCaseConverter());

            var contactTypes = new[]
            {
                ContactType.Save,
                ContactType.Address,
                ContactType.Phone
            };

            var contactView = new ContactView(false, contactTypes, false, false, false)
            {
                Margin = new Thickness(horizontalMargins, 0)
            };

            contactView.SetBinding(ContactView.AddressProperty,
                                   nameof(DealerDrawerViewModel.CurrentDealer) + "." + nameof(Dealer.Address));

            contactView.SetBinding(ContactView.CoordinateProperty,
                                   nameof(DealerDrawerViewModel.CurrentDealer) + "." + nameof(Dealer.GeoCoordinate));

            contactView.SetBinding(ContactView.PhoneProperty,
                                   nameof(DealerDrawerViewModel.CurrentDealer) + "." + nameof(Dealer.Phone));

            // The save entry runs FavoriteCommand and shows its saved state from IsFavorited.
            contactView.SetBinding(ContactView.SaveCommandProperty,
                                   nameof(DealerDrawerViewModel.FavoriteCommand));

            contactView.SetBinding(ContactView.IsSavedProperty,
                                   nameof(DealerDrawerViewModel.IsFavorited));


            // This runs on every construction, so each new summary view records one screen tag.
            App.Localytics.TagScreen("Dealer Summary");

            Children.Add(headerView);
            Children.Add(contactView);
        }
    }

}
