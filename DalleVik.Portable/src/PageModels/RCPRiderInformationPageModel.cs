/*
 * Edits the rider's name, email, postal code and country in the pairing flow, saves them to the
 * rider profile and moves on to the license agreement page. OnNavigatingTo loads the profile for
 * the signed-in user and fills the fields through SetInitialValues. The country picker returns
 * through OnNavigatingBackTo, and both paths resolve the chosen code to a full list entry with
 * GetCountry. Each editable property raises its matching error property for inline messages, while
 * ContinueCommand runs ValidateInputFields, SaveUpdatedValues and navigation in that order. United
 * States country codes are translated between the list's key and the rider profile's key in both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Customer;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Remote Control Pairing Rider Information Page Model.
    /// </summary>
    public class RCPRiderInformationPageModel : PageModelBase, IEnableLogger
    {
        private readonly INetworkConnectivityService networkConnectivityService;
        private readonly INavigationService navigationService;
        private readonly IGarageService garageService;
        private readonly IRiderProfileServiceClient riderProfileServiceClient;
        private readonly IUserDialogs userDialogs;
        private readonly IAuthStateService authStateService;
        /// <summary>
        /// Loaded in OnNavigatingTo and changed in place by SaveUpdatedValues; while it is null
        /// nothing is saved.
        /// </summary>
        private RiderProfile riderProfile;
        /// <summary>
        /// Built from riderProfile and used as the baseline to decide whether email, postal code
        /// and country changed.
        /// </summary>
        private CustomerAddress customerAddress;
        private CommandEx continueCommand;
        private CommandEx showCountriesCommand;
        private UserProfileDetail userProfileDetail;
        private string _firstName;
        private string _lastName;
        private string _email;
        private string _postalCode;
        /// <summary>
        /// Filled on first use by GetCountry from the region helper.
        /// </summary>
        private IList<CountryModel> _countries;
        private CountryModel _selectedCountry;
        private string _countryDisplay;
        /// <summary>
        /// Starts true so the view shows a connected state until OnAppearing reads the real value.
        /// </summary>
        private bool _hasConnectivity = true;
        private string _vehicleModelId = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="RCPRiderInformationPageModel"/> class.
        ///  c'tor.
        /// </summary>
        /// <param name="networkConnectivityService">The network connectivity service.</param>
        /// <param name="navigationService">Navigation Service.</param>
        /// <param name="garageService">Garage Service.</param>
        /// <param name="riderProfileServiceClient">Rider profile service client.</param>
        /// <param name="userDialogs">User dialogs service.</param>
        /// <param name="authStateService">Auth state service.</param>
        public RCPRiderInformationPageModel(
            INetworkConnectivityService networkConnectivityService,
            INavigationService navigationService,
            IGarageService garageService,
            IRiderProfileServiceClient riderProfileServiceClient,
            IUserDialogs userDialogs,
            IAuthStateService authStateService)
        {
            this.networkConnectivityService = networkConnectivityService;
            this.navigationService = navigationService;
            this.garageService = garageService;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.userDialogs = userDialogs;
            this.authStateService = authStateService;
        }

        /// <summary>
        /// Country model class.
        /// </summary>
        public class CountryModel
        {
            /// <summary>
            /// Gets or sets CountryCode.
            /// </summary>
            public string CountryCode { get; set; }

            /// <summary>
            /// Gets or sets CountryName.
            /// </summary>
            public string CountryName { get; set; }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                if (!string.Equals(_firstName, value, StringComparison.Ordinal))
                {
                    _firstName = value;
                    // Raises the error property first so a bound validation message refreshes
                    // together with the field.
                    RaisePropertyChanged(nameof(FirstNameError));
                    RaisePropertyChanged();
                }
            }
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                if (!string.Equals(_lastName, value, StringComparison.Ordinal))
                {
                    _lastName = value;
                    RaisePropertyChanged(nameof(LastNameError));
                    RaisePropertyChanged();
                }
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                if (!string.Equals(_email, value, StringComparison.Ordinal))
                {
                    _email = value;
                    RaisePropertyChanged(nameof(EmailError));
                    RaisePropertyChanged();
                }
            }
        }

        public string PostalCode
        {
            get => _postalCode;
            set
            {
                if (!string.Equals(_postalCode, value, StringComparison.Ordinal))
                {
                    _postalCode = value;
                    RaisePropertyChanged(nameof(PostalCodeError));
                    RaisePropertyChanged();
                }
            }
        }

        public IList<CountryModel> Countries
        {
            get => _countries;
            set
            {
                // Uses object equality, so for a List a new instance counts as a change even with
                // the same entries.
                if (!Equals(Countries, value))
                {
                    _countries = value;
                    RaisePropertyChanged();
                }
            }
        }

        public CountryModel SelectedCountry
        {
            get => _selectedCountry;
            set
            {
                // CountryModel does not override Equals, so this compares references: a new
                // instance with the same code still notifies.
                if (!Equals(_selectedCountry, value))
                {
                    _selectedCountry = value;
                    RaisePropertyChanged(nameof(CountryError));
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Holds the country name shown to the user; in this class only GetCountry sets it, and
        /// only when a match is found.
        /// </summary>
        public string CountryDisplay
        {
            get => _countryDisplay;
            set
            {
                if (!string.Equals(_countryDisplay, value, StringComparison.Ordinal))
                {
                    _countryDisplay = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool HasConnectivity
        {
            get => _hasConnectivity;
            set
            {
                if (_hasConnectivity != value)
                {
                    _hasConnectivity = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string VehicleModelId
        {
            get => _vehicleModelId;
            set
            {
                if (string.Equals(_vehicleModelId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _vehicleModelId = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets command to show countries.
        /// </summary>
        public CommandEx ShowCountriesCommand =>
            showCountriesCommand ?? (showCountriesCommand = new CommandEx(async () =>
            {
                App.Localytics.TagEvent(AnalyticsEventTags.CustomerAddressPage.TapChangeCountry);
                // Passes the current code so the picker can mark it; the picker's result comes
                // back through OnNavigatingBackTo.
                var navigationArgs = new CountryRegionSelectionPageModelArgs
                {
                    SelectionType = CountryRegionSelectionType.Country,
                    CurrentSelection = SelectedCountry?.CountryCode,
                };
                await navigationService.NavigateTo<CountryRegionSelectionPageModel>(navigationArgs);
            }));

        /// <summary>
        /// Whitespace-only names count as missing, in line with ValidateInputFields, which trims
        /// before checking.
        /// </summary>
        public string FirstNameError =>
            string.IsNullOrWhiteSpace(FirstName) ?
            StringResources.AddressPageRequiredError : null;

        public string LastNameError =>
            string.IsNullOrWhiteSpace(LastName) ?
            StringResources.AddressPageRequiredError : null;

        public string EmailError
        {
            get
            {
                // An empty email shows no inline error; the missing value is caught instead by
                // ValidateInputFields when Continue is tapped.
                if (string.IsNullOrWhiteSpace(Email))
                {
                    return null;
                }

                var regex = new Regex("^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$");
                if (!string.IsNullOrWhiteSpace(Email) && !regex.IsMatch(Email))
                {
                    return StringResources.AddContactInvalidEmailError;
                }

                return null;
            }
        }

        public string PostalCodeError =>
            string.IsNullOrWhiteSpace(PostalCode) ?
            StringResources.AddressPageRequiredError : null;

        /// <summary>
        /// When GetCountry finds no match its null result is assigned to SelectedCountry, which
        /// turns this error on.
        /// </summary>
        public string CountryError =>
            SelectedCountry == null ?
            StringResources.AddressPageRequiredError : null;

        /// <summary>
        /// Gets command to handle continue button tap.
        /// </summary>
        public CommandEx ContinueCommand =>
            continueCommand ?? (continueCommand = new CommandEx(OnContinueCommandAsync));

        /// <summary>
        /// Gets command to handle back button tap.
        /// </summary>
        public CommandEx BackButtonCommand =>
            new CommandEx(OnBackAsync);

        /// <inheritdoc/>
        public override async Task OnNavigatingTo(object parameter)
        {
            try
            {
                // Without an authenticated user nothing is loaded and the fields stay as they are.
                // The loading indicator is shown only on the loading path, but finally hides it on
                // every path.
                var authState = authStateService.CurrentAuthenticatedUser;

                if (authState != null)
                {
                    userProfileDetail = authState.Profile;
                    userDialogs.ShowLoading(StringResources.LoadingWithDots);
                    // A null result leaves the fields unset and riderProfile null, so
                    // SaveUpdatedValues later skips the save.
                    riderProfile = await riderProfileServiceClient.GetRiderProfile(true);
                    if (riderProfile != null)
                    {
                        SetInitialValues();
                    }
                }

                await base.OnNavigatingTo(parameter);
            }
            catch (ReauthenticationRequiredNavException)
            {
                // This navigation exception is logged as a warning and swallowed. If it was thrown
                // before base.OnNavigatingTo, that call is skipped. Other exceptions propagate
                // after the indicator is hidden.
                this.Log().Warn("[RC-15056] Failed initial navigation - refactor required to unify PoP experience.");
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }

        /// <inheritdoc/>
        public override async Task OnNavigatingBackTo(object parameter)
        {
            if (parameter is CountryRegionSelectionPageModelArgs args && args.SelectionType == CountryRegionSelectionType.Country)
            {
                // Seeds SelectedCountry with just the returned code because GetCountry reads the
                // code from there. The next assignment replaces it with the full list entry, or
                // with null when the code is not in the list.
                SelectedCountry = new CountryModel { CountryCode = args.CurrentSelection };

                var country = GetCountry();
                SelectedCountry = country;
            }

            await base.OnNavigatingBackTo(parameter);
        }

        /// <inheritdoc/>
        public override Task OnAppearing()
        {
            // Reads the current state before subscribing; OnDisappearing removes the handler, so
            // appearances and disappearances must stay paired.
            HasConnectivity = networkConnectivityService.CanMakeNetworkCall();
            networkConnectivityService.InternetAccessChanged += InternetAccessChangedHandler;
            return base.OnAppearing();
        }

        /// <inheritdoc/>
        public override Task OnDisappearing()
        {
            networkConnectivityService.InternetAccessChanged -= InternetAccessChangedHandler;
            return base.OnDisappearing();
        }

        public async Task OnContinueCommandAsync()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.RideCommandPlus.RiderInformationContinueTapped);
            // Validation stops at the first failing field, so the alert names only that field.
            var result = ValidateInputFields();

            if (!result.Success)
            {
                await userDialogs.AlertAsync(result.Message, string.Empty, StringResources.OkButtonText);
                return;
            }

            // The save is awaited before navigating, so if it throws no navigation happens.
            await SaveUpdatedValues();

            // Only a Vehicle carries a model id; otherwise the previous value, initially empty, is
            // forwarded.
            if (garageService.SelectedGarageMember is Vehicle vehicle)
            {
                VehicleModelId = vehicle.ModelId;
            }

            await navigationService.NavigateTo<LicenseAgreementPageModel>(new NavigationParameters
            {
                { "BypassReauth", true },
                { "VehicleModelId", VehicleModelId },
            });
        }

        private void InternetAccessChangedHandler(object sender, InternetAccess e)
        {
            HasConnectivity = e.CanMakeNetworkCall();
        }

        private async Task OnBackAsync()
        {
            await navigationService.PopModal(null, true);
        }

        private void SetInitialValues()
        {
            // Built once here; SaveUpdatedValues compares the edited fields against this object to
            // detect changes.
            customerAddress = riderProfile.BuildCustomerAddress();
            FirstName = riderProfile.FirstName;
            LastName = riderProfile.LastName;
            // Email comes from the authenticated user's profile detail, not from the rider
            // profile.
            Email = userProfileDetail?.Email;
            PostalCode = customerAddress?.PostalCode;
            string countryCode = customerAddress?.CountryCode;
            // A country already chosen in the picker is kept. Only when none is set does the
            // profile's code seed the lookup in GetCountry.
            if (SelectedCountry == null)
            {
                SelectedCountry = new CountryModel { CountryCode = countryCode };
            }

            SelectedCountry = GetCountry();
        }

        private CountryModel GetCountry()
        {
            CountryModel country;

            // Fills the list once. If the helper yields nothing or throws, the failure is only
            // logged and Countries keeps its previous value.
            if (Countries == null || !Countries.Any())
            {
                try
                {
                    var countries = CountryRegionHelper.Countries?.ToList();
                    if (countries != null && countries.Any())
                    {
                        Countries = countries.Select(c => new CountryModel
                        {
                            CountryCode = c.Key,
                            CountryName = c.Value,
                        }).ToList();
                    }
                }
                catch (Exception ex)
                {
                    this.Log().Warn($"Failed to retrieve Countries from the region helper.  {ex.Message}");
                }
            }

            // The rider profile and the country list use different keys for the United States. A
            // code equal to UnitedStatesKeyRiderProfile, ignoring case, is mapped to
            // UnitedStatesKey before lookup, and any other code is used as it is.
            var selectedCountryCode = SelectedCountry?.CountryCode?.ToLower() == CountryRegionHelper.UnitedStatesKeyRiderProfile.ToLower()
                ? CountryRegionHelper.UnitedStatesKey
                : SelectedCountry?.CountryCode;

            // Matching ignores case, so a lower-case stored code still finds its entry. With no
            // match the method returns null and leaves CountryDisplay unchanged.
            country = Countries.FirstOrDefault(c =>
                c.CountryCode.ToLower() == selectedCountryCode?.ToLower());

            if (country != null)
            {
                CountryDisplay = country.CountryName;
                // Replaces a placeholder that holds only a code with the list entry, so
                // CountryName is available to the view.
                SelectedCountry = country;
            }

            return country;
        }

        private async Task SaveUpdatedValues()
        {
            // No profile was loaded, so the method returns without calling the service.
            if (riderProfile == null)
            {
                return;
            }

            var cancellationTokenSource = new CancellationTokenSource();
            if (FirstName != riderProfile.FirstName)
            {
                riderProfile.FirstName = FirstName;
            }

            if (LastName != riderProfile.LastName)
            {
                riderProfile.LastName = LastName;
            }

            if (customerAddress != null)
            {
                // Reverses the mapping in GetCountry: the list's United States key becomes the
                // rider profile's key, so both the comparison below and the saved value use the
                // profile's form.
                var countryCode = string.Equals(SelectedCountry.CountryCode, CountryRegionHelper.UnitedStatesKey, StringComparison.OrdinalIgnoreCase)
                    ? CountryRegionHelper.UnitedStatesKeyRiderProfile
                    : SelectedCountry.CountryCode;
                // The three address fields are saved together: if any one differs from the loaded
                // address, all three are copied onto the profile. When customerAddress is null
                // they are never written.
                if (Email != customerAddress.Email ||
                    PostalCode != customerAddress.PostalCode ||
                    countryCode != customerAddress.CountryCode)
                {
                    riderProfile.Email = Email;
                    riderProfile.PostalCode = PostalCode;
                    riderProfile.Country = countryCode;
                }
            }

            // The update is sent on every Continue that reaches this point, even when no field
            // changed.
            await riderProfileServiceClient.UpdateRiderProfile(riderProfile, cancellationTokenSource);
        }

        private (bool Success, string Message) ValidateInputFields()
        {
            // First name, last name and postal code are trimmed, so whitespace-only input fails;
            // email is checked without trimming.
            if (string.IsNullOrEmpty(FirstName?.Trim()))
            {
                return (false, StringResources.FirstNameRequiredText);
            }

            if (string.IsNullOrEmpty(LastName?.Trim()))
            {
                return (false, StringResources.LastNameRequiredText);
            }

            if (string.IsNullOrEmpty(Email))
            {
                return (false, StringResources.EmailRequiredText);
            }

            if (string.IsNullOrEmpty(PostalCode?.Trim()))
            {
                return (false, StringResources.PostalCodeRequiredText);
            }

            // Checks the code rather than the object, since SelectedCountry can hold a placeholder
            // whose code is null.
            if (string.IsNullOrEmpty(SelectedCountry?.CountryCode))
            {
                return (false, StringResources.CountryRequiredText);
            }

            return (true, string.Empty);
        }
    }
}
