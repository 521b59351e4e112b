/*
 * Link item whose address is looked up from the rentals URLs by the app's SKU and whose text
 * depends on that same SKU. Both are computed once and cached per instance.
 */
using System;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.ExternalLinks
{
    public class RentalsExternalLinkViewModel : BaseExternalLinkViewModel
    {
        private string displayText;
        public override string DisplayText => displayText ?? (displayText = GetDisplayText());

        private Uri uri;
        protected override Uri Uri => uri ?? (uri = new Uri(AppConfig.RentalsUrls[AppConfig.AppSku]));

        public RentalsExternalLinkViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        private string GetDisplayText()
        {
            // The IND SKU uses the rentals string; every other SKU uses the other side-drawer
            // string.
            return AppConfig.AppSku == AppSku.IND
                ? StringResources.SideDrawerPageListItemRentals.ToTitleCase()
                : StringResources.SideDrawerPageListItemPolarisAdventures.ToTitleCase();
        }
    }
}
