/*
 * Shows a land parcel in the map's top drawer. Navigating with a Parcel sets the parcel and maps
 * its category to a display label and an image file name, while other properties format owner and
 * type text for binding. The constructor subscribes to unit changes on the UI thread so the area
 * text can be re-raised. HandleDone drops that subscription before the base closes the drawer.
 * Owner and FormattedTypeAndDescription read Parcel without a null check, so a parcel must be set
 * before they are bound.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;
using Splat;
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class ParcelDrawerViewModel : TopDrawerViewModel, IEnableLogger
    {
        #region commands

        #endregion

        #region bindings
        private string parcelNumbText;
        private string landInfoColor;
        private readonly IValueConverter areaConverter;
        /// <summary>
        /// Cleared in HandleDone after unsubscribing, so the subscription is released only once.
        /// </summary>
        private object useMetricChangedMessageToken;
        private Parcel parcel;

        #endregion
        public ParcelDrawerViewModel(IAuthenticationService authenticationService, IUserDialogs dialogService,
         IConfigurationService configurationService, IExternalShareService shareService, IEventHub eventHub,
         ITopDrawerNavigationService topDrawerNavigationService, IFeatureService featureService, INavigationService navigationService, IThreadInvocationHelper threadHelper)
             : base(authenticationService, dialogService, configurationService, shareService, eventHub,
                  topDrawerNavigationService, featureService, navigationService, threadHelper)
        {
            areaConverter = new UserUnitsConverter(UserUnits.SqMiAndAcresOrSqKmAndHectaresOrSqFtAndSqMeters, "0.#", string.Empty, UserUnitsDisplay.NumberAndUnits);

            if (useMetricChangedMessageToken == null)
            {
                // Subscribed on the UI thread, so UpdateUnits raises its notification there.
                useMetricChangedMessageToken = this.eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(UseMetricChangedMessageHandler);
            }
        }

        private void UseMetricChangedMessageHandler(UseMetricChangedMessage msg)
        {
            UpdateUnits();
        }

        #region properties
        public Parcel Parcel
        {
            get => parcel;
            set
            {
                if (object.Equals(parcel, value))
                {
                    return;
                }

                parcel = value;
                // Each text derived from the parcel is raised as well, since each one reads
                // Parcel.
                RaisePropertyChanged(nameof(Owner));
                RaisePropertyChanged("FormattedArea");
                RaisePropertyChanged(nameof(FormattedTypeAndDescription));
                RaisePropertyChanged(nameof(Parcel));
            }
        }

        #endregion

        #region property change handling
        /// <summary>
        /// Only a Parcel parameter changes state. Any other value, including null, is passed
        /// straight to the base.
        /// </summary>
        public override Task OnNavigatedTo(object parameter)
        {
            if (parameter != null)
            {
                if (parameter is Parcel p)
                {
                    Parcel = p;
                    // A Description of exactly "Private" takes precedence over ParcelNumb.
                    // Otherwise ParcelNumb selects an agency label and image, and any unmatched
                    // value, including null, falls through to Mixed Public/Private with
                    // Unknown.png. For example, ParcelNumb "BLM" gives Bureau of Land Management
                    // with BLM.png.
                    if (Parcel.Description == "Private")
                    {
                        ParcelNumbText = "Private Land";
                        LandInfoColor = "PrivateLand.png";
                        
                    }
                    else
                    {
                        switch (Parcel.ParcelNumb)
                        {
                            case "UsForestService":
                                ParcelNumbText = "U.S. Forest Service";
                                LandInfoColor = "USForestService.png";
                                break;
                            case "NationalParkService":
                                ParcelNumbText = "U.S. National Park Service";
                                LandInfoColor = "NationalParkService.png";
                                break;
                            case "BLM":
                                ParcelNumbText = "Bureau of Land Management";
                                LandInfoColor = "BLM.png";
                                break;
                            case "FishAndWildlife":
                                ParcelNumbText = "U.S. Fish and Wildlife Service";
                                LandInfoColor = "FishAndWildlife.png";
                                break;
                            case "State":
                                ParcelNumbText = "State";
                                LandInfoColor = "State.png";
                                break;
                            case "BureauOfReclamation":
                                ParcelNumbText = "Bureau Of Reclamation";
                                LandInfoColor = "BureauOfReclamation.png";
                                break;
                            case "Wilderness":
                                ParcelNumbText = "National Wilderness";
                                LandInfoColor = "Wilderness.png";
                                break;
                            default:
                                ParcelNumbText = "Mixed Public/Private";
                                LandInfoColor = "Unknown.png";
                                break;
                        }
                    }    
                }
            }
            return base.OnNavigatedTo(parameter);
        }

        public string ParcelNumbText
        {
            get => parcelNumbText;
            set
            {
                // The ordinal comparison means only an exact text change raises a notification.
                if (string.Equals(parcelNumbText, value, StringComparison.Ordinal))
                {
                    return;
                }
                parcelNumbText = value;
                RaisePropertyChanged(nameof(ParcelNumbText));
            }
    }

        public string LandInfoColor
        {
            get => landInfoColor;
            set
            {
                if (string.Equals(landInfoColor, value, StringComparison.Ordinal))
                {
                    return;
                }

                landInfoColor = value;
                RaisePropertyChanged(nameof(LandInfoColor));
            }
        }

        public string Owner
        {
            // A null or empty owner falls back to the UnknownOwner resource text.
            get => string.IsNullOrEmpty(Parcel.Owner) ? StringResources.UnknownOwner : Parcel.Owner;
        }

        public string FormattedTypeAndDescription
        {
            // When both parts are present they are joined with a bullet, so Type "Forest" and
            // Description "Open" give "Forest • Open". When only one part is present it is
            // returned on its own. When Type is empty, Description is returned even if it is also
            // null or empty.
            get
            {
                if (string.IsNullOrEmpty(Parcel.Type))
                {
                    return Parcel.Description;
                }
                else if (string.IsNullOrEmpty(Parcel.Description))
                {
                    return Parcel.Type;
                }
                return $"{Parcel.Type} • {Parcel.Description}";
            }
        }

        /// <summary>
        /// Raises FormattedArea by name when units change. The method is virtual, so derived
        /// drawers can override it.
        /// </summary>
        public virtual void UpdateUnits()
        {
            RaisePropertyChanged("FormattedArea");
        }

        #endregion

        /// <summary>
        /// Unsubscribes before the base closes the drawer. A second call finds the token null and
        /// skips that step.
        /// </summary>
        protected override Task HandleDone()
        {
            if (useMetricChangedMessageToken != null)
            {
                eventHub.Unsubscribe<UseMetricChangedMessage>(useMetricChangedMessageToken);
                useMetricChangedMessageToken = null;
            }
            return base.HandleDone();
        }
    }
}
