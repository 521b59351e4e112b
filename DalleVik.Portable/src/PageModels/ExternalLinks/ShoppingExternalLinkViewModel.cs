/*
 * Link item whose text is the shopping side-drawer string in title case and whose address is the
 * configured shopping URL. Both are computed on first access and cached, and a null result is read
 * again next time.
 */
using System;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.ExternalLinks
{
    public class ShoppingExternalLinkViewModel : BaseExternalLinkViewModel
    {
        private string displayText;
        public override string DisplayText => displayText ??
                                              (displayText = StringResources.SideDrawerPageListItemShopping
                                                  .ToTitleCase());

        private Uri uri;
        protected override Uri Uri => uri ?? (uri = AppConfig.ShoppingUrl);

        public ShoppingExternalLinkViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
