/*
 * Link item for the help page whose address depends on the ride type that is current when Uri is
 * first read. The built Uri is cached, so later ride type changes do not update it.
 */
using System;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.ExternalLinks
{
    public class HelpExternalLinkViewModel : BaseExternalLinkViewModel
    {
        private string displayText;
        public override string DisplayText => displayText ??
                                              (displayText = StringResources.SideDrawerPageListItemHelp
                                                  .ToTitleCase());

        private Uri url;
        /// <summary>
        /// new Uri throws if the configured help URL is null or not an absolute URI.
        /// </summary>
        protected override Uri Uri => url ?? (url = new Uri(AppConfig.GetHelpUrl(RideTypeService.CurrentRideType)));

        protected IRideTypeService RideTypeService { get; }

        public HelpExternalLinkViewModel(
            IRideTypeService rideTypeService,
            INavigationService navigationService) : base(navigationService)
        {
            RideTypeService = rideTypeService ?? throw new ArgumentNullException(nameof(rideTypeService));
        }
    }
}
