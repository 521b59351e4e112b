/*
 * Link item whose text is the finance side-drawer string in title case and whose address is the
 * configured finance URL. Both are read on first access and cached for the instance's lifetime,
 * and a null result is read again on the next access.
 */
using System;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.ExternalLinks
{
    public class FinanceExternalLinkViewModel : BaseExternalLinkViewModel
    {
        private string displayText;
        public override string DisplayText => displayText ??
                                              (displayText = StringResources.SideDrawerPageListItemFinance
                                                  .ToTitleCase());

        private Uri uri;
        protected override Uri Uri => uri ?? (uri = AppConfig.FinanceUrl);

        public FinanceExternalLinkViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
