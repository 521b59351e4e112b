/*
 * Turns one external contact's address, email, phone and website into bindable commands that open
 * maps, mail, the dialer or the browser, plus a messaging command that goes to SMS or group
 * messaging depending on a feature flag. Each command property builds a fresh CommandEx from the
 * current ExternalContactModel on every read, and the values it needs are captured when the
 * property is read. For that reason, the model setter raises change notifications for those
 * properties, so bindings fetch commands built from the new model.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using System.Reactive.Linq;
using DalleVik.Portable.Services.GroupRide;
using System.Collections.Generic;

namespace DalleVik.Portable
{
	public class ExternalContactViewModel : ViewModelBase
	{
		private readonly IMessagingService messagingService;
		private readonly INavigationService navigationService;
		private readonly IFeatureService featureService;
		private readonly IGroupRideService groupRideService;

		private ExternalContactModel externalContactModel = new ExternalContactModel();

		public ExternalContactViewModel(IMessagingService messagingService, INavigationService navigationService, IFeatureService featureService, IGroupRideService groupRideService)
		{
			this.messagingService = messagingService;
			this.navigationService = navigationService;
			this.featureService = featureService;
			this.groupRideService = groupRideService;
		}

		public ExternalContactModel ExternalContactModel
		{
			get => externalContactModel;
			set
			{
				if (Equals(externalContactModel, value))
				{
					return;
				}

				externalContactModel = value;
				RaisePropertyChanged(nameof(NavigateToAddressCommand));
				RaisePropertyChanged(nameof(NavigateToEmailCommand));
				RaisePropertyChanged(nameof(NavigateToPhoneCommand));
				RaisePropertyChanged(nameof(IsPhoneShared));
				RaisePropertyChanged(nameof(NavigateToWebsiteCommand));
				RaisePropertyChanged(nameof(ExternalContactModel));
			}
		}

		/// <summary>
		/// Read from the feature service on each access rather than cached.
		/// </summary>
		public bool IsGroupMessagingEnable
		{
			get => featureService.IsGroupMessagingEnabled();
		}

		public CommandEx NavigateToAddressCommand
		{
			get
			{
				// Prefers the formatted address; when Address is null or its formatted string is
				// empty, the coordinate is used instead.
				string addressStr = (ExternalContactModel.Address != null) ? ExternalContactModel.Address.AddressUrlFormatted : null;
				string requestUri = String.Empty;
				if (!string.IsNullOrEmpty(addressStr))
				{
					// OnPlatform receives one URI per platform case, with an empty string as the
					// last case.
					requestUri = LegacyFunctions.OnPlatform($"https://maps.apple.com/maps?daddr={addressStr}", $"geo:0,0?q={addressStr}", string.Empty);
				}
				else
				{
					// Invariant culture keeps a dot as the decimal separator, so the comma cleanly
					// separates latitude from longitude; e.g. 59.3293 and 18.0686 become
					// "59.32930,18.06860".
					string coordinateStr = String.Format(CultureInfo.InvariantCulture, "{0:f5},{1:f5}", ExternalContactModel.Coordinate.Latitude, ExternalContactModel.Coordinate.Longitude);
					requestUri = LegacyFunctions.OnPlatform(String.Format("https://maps.apple.com/maps?saddr=Current+Location&daddr={0}", coordinateStr), String.Format("https://maps.google.com/maps?saddr=My+Location&daddr={0}", coordinateStr), string.Empty);
				}

				return new CommandEx(() => NavigateToExternalUri(requestUri));
			}
		}

		public CommandEx NavigateToEmailCommand
		{
			get
			{
				if (string.IsNullOrWhiteSpace(ExternalContactModel.EmailAddress))
				{
					// Without an email address, the command still exists but only calls LogError.
					return new CommandEx(() => LogError("email"));
				}
				return new CommandEx(async () =>
				{
					// If the device cannot send email, the command does nothing; otherwise it
					// waits 100 ms and then opens a draft with the address, subject and body.
					if (messagingService.CanDoEmailMessaging())
					{
						EmailMessage email = new EmailMessage
						{
							To = ExternalContactModel.EmailAddress,
							Subject = ExternalContactModel.EmailSubject,
							Body = ExternalContactModel.MessageBody
						};
						await Task.Delay(100);
						messagingService.OpenEmail(email);
					}
				});
			}
		}

		public CommandEx NavigateToPhoneCommand
		{
			get
			{
				if (string.IsNullOrWhiteSpace(ExternalContactModel.Phone))
				{
					return new CommandEx(() => LogError("phone"));
				}
				// cut off the "+" in international numbers
                string phoneNumber = Regex.Replace(ExternalContactModel.Phone, @"[^\d]", string.Empty);
                // Every non-digit is stripped, so "+47 (22) 33-44" becomes "47223344" and the URI
                // is "tel:47223344".
                string phoneString = $"tel:{phoneNumber}";
                return new CommandEx(async () => { NavigateToExternalUri(phoneString); });
			}
		}

        /// <summary>
        /// Mirrors CanDoSMSMessaging at each read; the message command checks it before opening
        /// SMS.
        /// </summary>
        public bool CanSendSmsAndMakePhoneCalls
        {
            get
            {
                if (messagingService.CanDoSMSMessaging())
                {
                    return true;
                }
                return false;

            }
        }

		public bool IsPhoneShared
		{
			get => !string.IsNullOrWhiteSpace(ExternalContactModel.Phone);
		}

		public CommandEx NavigateToMessageCommand
		{
			get
			{
				return new CommandEx(async () =>
				{
					// With a phone and group messaging on, opens the options popup with the
					// contact; with a phone and the feature off, opens SMS with digits only when
					// SMS is available; with no phone and the feature on, tags analytics and opens
					// group messaging modally for the active group; otherwise does nothing.
					if (IsPhoneShared)
					{
						if (featureService.IsGroupMessagingEnabled()) {
							var parameters = new NavigationParameters
							{
								{ "GroupRideContact", ExternalContactModel }
							};
							await navigationService.NavigateToPopup<GroupMessageOptionsPopupPageModel>(parameters);
						}
						else
						{
							var phoneNumber = Regex.Replace(ExternalContactModel.Phone, @"[^\d]", string.Empty);
							if (CanSendSmsAndMakePhoneCalls)
							{
								messagingService.OpenSMS(phoneNumber, ExternalContactModel.MessageBody);
							}
						}
					}
					else if (featureService.IsGroupMessagingEnabled())
					{
						App.Localytics.TagEvent(AnalyticsEventTags.GroupMessaging.Viewed, new Dictionary<string, string>
						{
							{ "Origin", "Map Drawer" }
						});
						var parameters = new NavigationParameters
						{
							{ "ActiveGroup", groupRideService.ActiveGroup },
							{ "IsPresentedModally", true}
						};
                        await navigationService.NavigateToModal<GroupMessagingPageModel>(parameters, true);
					}
				});
			}
		}

		public CommandEx NavigateToWebsiteCommand
		{
			get
			{
				if (string.IsNullOrWhiteSpace(ExternalContactModel.Website))
				{
					return new CommandEx(() => LogError("website"));
				}

				return new CommandEx(async () =>
				{
					// The raw website string is tagged and opened without any changes.
					var url = ExternalContactModel.Website;
					App.Localytics.TagEvent(AnalyticsEventTags.MapPage.TapContactWebsite, new Dictionary<string, string>
					{
						{ "URL", url }
					});
					NavigateToExternalUri(url);
				});
			}
		}

        public void LogError(string type)
        {
            
        }
    }
}
