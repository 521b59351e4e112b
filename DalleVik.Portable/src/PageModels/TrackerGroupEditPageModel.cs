/*
 * Drives a page that creates a new group ride group or edits an existing one. OnNavigatingTo picks
 * the mode from its parameter and sets up TrackerGroup, which is the shared state: the Name,
 * Passcode, IsPasscodeRequired and IsHiddenToNearbyRiders properties read and write straight
 * through to it. Each of them returns a default while no group is held and drops writes.
 * SaveCommand validates the fields, then calls PostGroupUpdates, which sends the group to the
 * service and navigates back with it only when the service reports it as created.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using Group = DalleVik.Portable.Models.GroupRide.Group;

namespace DalleVik.Portable.PageModels
{
    public class TrackerGroupEditPageModel : GroupRidePageModelBase
    {
        private readonly IConfigurationService configService;
        private readonly IGroupRideService trackerService;
        private readonly IUserDialogs dialogService;
        private readonly INavigationService navigationService;
        private CommandEx saveCommand;

        public TrackerGroupEditPageModel(
            IConfigurationService configService,
            IEventHub eventHub,
            INetworkConnectivityService networkConnectivityService,
            IGroupRideService trackerService,
            IUserDialogs dialogService,
            INavigationService navigationService)
            : base(eventHub, networkConnectivityService)
        {
            this.configService = configService;
            this.trackerService = trackerService;
            this.dialogService = dialogService;
            this.navigationService = navigationService;
        }

        /// <summary>
        /// Accepts only ASCII letters, digits and spaces across the whole string because of the ^
        /// and $ anchors, so "Ride 1" passes and "Ride-1" fails; the * quantifier also lets an
        /// empty string match.
        /// </summary>
        public Regex SpecialCharacter = new Regex("^[a-zA-Z0-9 ]*$");

        private bool groupIsNew;

        /// <summary>
        /// Set only by OnNavigatingTo; PostGroupUpdates reads it to choose between the save and
        /// update loading messages.
        /// </summary>
        public bool GroupIsNew
        {
            get => groupIsNew;
            set
            {
                if (groupIsNew == value)
                {
                    return;
                }

                groupIsNew = value;
                RaisePropertyChanged(nameof(GroupIsNew));
            }
        }

        /// <summary>
        /// Returns an empty string instead of null, so callers such as SaveCommand can test it
        /// without a null check.
        /// </summary>
        public string Name
        {
            get
            {
                if (this.TrackerGroup?.Name == null)
                {
                    return string.Empty;
                }

                return this.TrackerGroup.Name;
            }

            set
            {
                if (string.Equals(this.Name, value, StringComparison.Ordinal))
                {
                    return;
                }

                // With no group the value is dropped, but change notifications are still raised,
                // so the binding re-reads the empty default.
                if (this.TrackerGroup != null)
                {
                    this.TrackerGroup.Name = value;
                }

                // The command instance is cached, so this notification only makes bindings re-read
                // the same ValidateNameCommand object.
                RaisePropertyChanged(nameof(ValidateNameCommand));
                RaisePropertyChanged(nameof(Name));
            }
        }

        private string errorMessage;

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                if (string.Equals(errorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        private CommandEx validateNameCommand;

        public CommandEx ValidateNameCommand => validateNameCommand ?? (validateNameCommand = new CommandEx(ValidateName));

        /// <summary>
        /// Sets ErrorMessage to the invalid-characters text only for a non-empty name that fails
        /// the regex, and otherwise clears it to null. An empty name is not an error here;
        /// SaveCommand reports it separately with a toast.
        /// </summary>
        private void ValidateName()
        {
            string errorMessage = null;

            if (!string.IsNullOrEmpty(this.Name))
            {
                if (!this.SpecialCharacter.IsMatch(this.Name))
                {
                    errorMessage = StringResources.InvalidCharacters;
                }
            }

            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Never returns null, which lets SaveCommand read Passcode.Length safely.
        /// </summary>
        public String Passcode
        {
            get
            {
                if (this.TrackerGroup?.Passcode == null)
                {
                    return string.Empty;
                }

                return this.TrackerGroup?.Passcode;
            }

            set
            {
                if (string.Equals(this.Passcode, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (this.TrackerGroup == null)
                {
                }
                else if (string.IsNullOrWhiteSpace(value))
                {
                    this.TrackerGroup.Passcode = string.Empty;
                }
                else
                {
                    this.SetTrackerGroupPasscode(value);
                }

                RaisePropertyChanged(nameof(Passcode));
            }
        }

        /// <summary>
        /// Maps to the group's IsPrivate flag; SaveCommand needs a 4-digit passcode only while this
        /// is true.
        /// </summary>
        public bool IsPasscodeRequired
        {
            get => this.TrackerGroup?.IsPrivate ?? false;

            set
            {
                if (this.IsPasscodeRequired == value)
                {
                    return;
                }

                if (this.TrackerGroup != null)
                {
                    this.TrackerGroup.IsPrivate = value;
                }

                RaisePropertyChanged(nameof(IsPasscodeRequired));
            }
        }

        /// <summary>
        /// Maps to the group's IsHidden flag and reads false while no group is held.
        /// </summary>
        public bool IsHiddenToNearbyRiders
        {
            get => this.TrackerGroup?.IsHidden ?? false;

            set
            {
                if (IsHiddenToNearbyRiders == value)
                {
                    return;
                }

                if (this.TrackerGroup != null)
                {
                    this.TrackerGroup.IsHidden = value;
                }

                RaisePropertyChanged(nameof(IsHiddenToNearbyRiders));
            }
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: invalid characters (shown
        /// through ErrorMessage), then a blank name, then the passcode length. Only when all three
        /// pass is the group posted.
        /// </summary>
        public virtual CommandEx SaveCommand => saveCommand ?? (saveCommand = new CommandEx(async () =>
        {
            this.ValidateName();

            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(Name))
            {
                dialogService.Toast(StringResources.GroupRideCreateGroupNoNameErrorMessage, TimeSpan.FromSeconds(2));
                await Task.Delay(0);
                return;
            }

            // Because SetTrackerGroupPasscode keeps at most four digits, a length of exactly 4
            // means four digits were entered. For example, a private group with "12" shows the
            // passcode toast and is not saved.
            if (IsPasscodeRequired && Passcode.Length != 4)
            {
                this.dialogService.Toast(StringResources.GroupRideCreatePasscodeErrorMessage, TimeSpan.FromSeconds(2));
                await Task.Delay(0);
                return;
            }

            await PostGroupUpdates();
        }));

        private string title;

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        private string toolbarRightText;

        public string ToolbarRightText
        {
            get => toolbarRightText;
            set
            {
                if (string.Equals(toolbarRightText, value, StringComparison.Ordinal))
                {
                    return;
                }

                toolbarRightText = value;
                RaisePropertyChanged(nameof(ToolbarRightText));
            }
        }

        private Group trackerGroup;

        /// <summary>
        /// Every wrapper property reads from this group, so replacing it raises change
        /// notifications for all of them.
        /// </summary>
        public Group TrackerGroup
        {
            get => trackerGroup;
            set
            {
                if (object.Equals(trackerGroup, value))
                {
                    return;
                }

                trackerGroup = value;

                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(ValidateNameCommand));
                RaisePropertyChanged(nameof(Passcode));
                RaisePropertyChanged(nameof(IsPasscodeRequired));
                RaisePropertyChanged(nameof(IsHiddenToNearbyRiders));
                RaisePropertyChanged(nameof(TrackerGroup));
            }
        }

        /// <summary>
        /// A Group parameter selects edit mode, and that same instance is edited in place. Any
        /// other parameter selects create mode with a fresh Group; a non-empty string parameter is
        /// also stored as the new group's DeviceId.
        /// </summary>
        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is Group group)
            {
                this.TrackerGroup = group;
                Title = StringResources.TrackerGroupEditPageTitleEdit.SkuCasing();
                ToolbarRightText = StringResources.ToolbarItemDone;
                GroupIsNew = false;
            }
            else
            {
                Title = StringResources.TrackerGroupEditPageTitleCreate.SkuCasing();
                ToolbarRightText = StringResources.ToolbarItemCreate;
                GroupIsNew = true;
                TrackerGroup = new Group();
                // These run after the new Group is assigned, so they write to it, and each setter
                // returns early when its value already matches the fresh group's defaults.
                this.Name = string.Empty;
                this.Passcode = string.Empty;
                this.IsPasscodeRequired = false;
                this.IsHiddenToNearbyRiders = false;
                if (parameter is string deviceId && !string.IsNullOrEmpty(deviceId))
                {
                    TrackerGroup.DeviceId = deviceId;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends both new and edited groups through CreateGroup after marking the group as joined,
        /// and hides the loading dialog on both the success path and the failure path. A
        /// FilteredProfanity result clears the name and shows an alert. A network exception shows a
        /// connectivity alert, while other exceptions are caught without an alert.
        /// </summary>
        private async Task PostGroupUpdates()
        {
            var message = StringResources.GroupRideCreateGroupUpdateMessage;
            if (GroupIsNew) message = StringResources.GroupRideCreateGroupSaveMessage;
            dialogService.ShowLoading(message);
            CreateGroupResult? result = null;
            try
            {
                this.TrackerGroup.Joined = true;
                result = await trackerService.CreateGroup(this.TrackerGroup);
                dialogService.HideLoading();
                if(result ==  CreateGroupResult.FilteredProfanity)
                {
                    this.Name = string.Empty;
                    await dialogService.AlertAsync(StringResources.GroupRideCreateGroupProfanityErrorMessage, StringResources.GroupRideCreateGroupErrorTitle, StringResources.OkButtonText, null);
                }
            }
            catch (Exception e)
            {
                dialogService.HideLoading();
                if (e.IsNetworkException())
                {
                    
                    await dialogService.AlertAsync(StringResources.GroupRideCreateGroupNoConnectivityErrorMessage, StringResources.GroupRideCreateGroupErrorTitle, null, null);
                }
            }
            finally
            {
                // result stays null when CreateGroup throws, so navigation back, carrying the
                // group, happens only when the service returned Created.
                if (result == CreateGroupResult.Created)
                {
                    await navigationService.GoBack(this.TrackerGroup,false);
                }
            }
        }

        /// <summary>
        /// Keeps only the ASCII digits, in their original order, and stops once it has four. For
        /// example, "1a2-3456" becomes "1234", and "ab" becomes an empty string.
        /// </summary>
        private void SetTrackerGroupPasscode(string value)
        {
            if (this.TrackerGroup == null)
            {
                return;
            }

            var builder = new StringBuilder();

            foreach (var character in value)
            {
                if (character >= '0' && character <= '9')
                {
                    builder.Append(character);
                }

                // The length is checked after each character, so the loop ends as soon as the
                // fourth digit is appended and ignores the rest of the input.
                if (builder.Length == 4)
                {
                    break;
                }
            }

            TrackerGroup.Passcode = builder.ToString();
        }
    }
}
