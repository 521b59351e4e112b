/*
 * Link item whose text is the insurance side-drawer string in title case and whose address is the
 * configured insurance URL. Both are computed on first access and kept, and a null result is read
 * again next time.
 */
using System;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.ExternalLinks
{
    public class InsuranceExternalLinkViewModel : BaseExternalLinkViewModel
    {
        private string displayText;
        public override string DisplayText => displayText ??
                                              (displayText = StringResources.SideDrawerPageListItemInsurance
                                                  .ToTitleCase());

        private Uri uri;
        protected override Uri Uri => uri ?? (uri = AppConfig.InsuranceUrl);

        public InsuranceExternalLinkViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
