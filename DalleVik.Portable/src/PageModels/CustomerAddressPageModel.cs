/*
 * Backs an address edit page by holding one CustomerAddress and exposing each of its fields as a
 * bindable property that reads blank values as empty strings. From those fields it derives a
 * per-field error message and an overall HasError flag. Each setter writes straight into the held
 * address and raises change notifications for the field, its error and any dependent properties,
 * so bound views stay current. Forward navigation supplies the address or creates a new one, and
 * the country and region pickers hand their choice back through OnNavigatedTo on backward
 * navigation, where it is applied through the normal setters. Saving is refused while any error is
 * present; otherwise the address goes to the profile service under a cancellable progress dialog,
 * and the page goes back on success.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;

using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Customer;
using DalleVik.Portable.Services.Customer;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Every property reads through Address, so with no address loaded the strings read as empty,
    /// the booleans read false and most setters only raise notifications.
    /// </summary>
    public class CustomerAddressPageModel : PageModelBase
    {
        private readonly IUserDialogs dialogService;
        private readonly ICustomerProfileServiceClient customerProfileServiceClient;

        /// <summary>
        /// Each command is created on its first read and cached here, so every binding that reads a
        /// command property gets the same instance.
        /// </summary>
        private CommandEx cancelCommand;
        private CommandEx saveCommand;
        private CommandEx showCountriesCommand;
        private CommandEx showRegionsCommand;

        /// <summary>
        /// Forward navigation can pass an existing instance, and the setters write into it
        /// directly, so edits change that object in place.
        /// </summary>
        private CustomerAddress address;

        public CustomerAddressPageModel(IUserDialogs dialogService, ICustomerProfileServiceClient customerProfileServiceClient)
        {
            this.dialogService = dialogService;
            this.customerProfileServiceClient = customerProfileServiceClient;
        }

        public CustomerAddress Address
        {
            get => address;
            set
            {
                // Static Equals handles null on either side, and assigning the same address again
                // does nothing. Any other assignment refreshes every bound property below, because
                // all of them read through the new instance.
                if (Equals(address, value))
                {
                    return;
                }

                address = value;

                RaisePropertyChanged(nameof(CountryCode));
                RaisePropertyChanged(nameof(CountryName));
                RaisePropertyChanged(nameof(CountryHasStateProvince));
                RaisePropertyChanged(nameof(StateProvinceTitle));
                RaisePropertyChanged(nameof(PhoneNumber));
                RaisePropertyChanged(nameof(PhoneNumberError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(CountryCodeError));
                RaisePropertyChanged(nameof(PostalCodeError));
                RaisePropertyChanged(nameof(FirstName));
                RaisePropertyChanged(nameof(FirstNameError));
                RaisePropertyChanged(nameof(LastName));
                RaisePropertyChanged(nameof(LastNameError));
                RaisePropertyChanged(nameof(Email));
                RaisePropertyChanged(nameof(EmailError));
                RaisePropertyChanged(nameof(AddressLine1));
                RaisePropertyChanged(nameof(AddressLine1Error));
                RaisePropertyChanged(nameof(AddressLine2));
                RaisePropertyChanged(nameof(City));
                RaisePropertyChanged(nameof(CityError));
                RaisePropertyChanged(nameof(Region));
                RaisePropertyChanged(nameof(RegionError));
                RaisePropertyChanged(nameof(PostalCode));
                RaisePropertyChanged(nameof(IsBillingAddress));
                RaisePropertyChanged(nameof(IsShippingAddress));
                RaisePropertyChanged(nameof(Address));
            }
        }

        public string CountryCode
        {
            // Null or whitespace-only codes read as empty, so CountryName and the United States
            // and Canada comparisons never see null.
            get => Address != null && !string.IsNullOrWhiteSpace(Address.CountryCode) ?
                Address.CountryCode :
                string.Empty;
            set
            {
                // The check runs against the normalized value, so writing an empty string over a
                // null code returns here and leaves the model unchanged.
                if (string.Equals(CountryCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (Address != null)
                {
                    // A region belongs to its country, so a country change clears the region first
                    // through the Region setter, which also refreshes RegionError. The region then
                    // has to be picked again, because RegionError treats empty as missing.
                    if (Address.CountryCode != value)
                    {
                        Region = string.Empty;
                    }

                    Address.CountryCode = value;
                }

                // Phone formatting and validation, postal validation and the state or province
                // label all depend on the country, so they are refreshed along with it.
                RaisePropertyChanged(nameof(CountryName));
                RaisePropertyChanged(nameof(CountryHasStateProvince));
                RaisePropertyChanged(nameof(StateProvinceTitle));
                RaisePropertyChanged(nameof(PhoneNumber));
                RaisePropertyChanged(nameof(PhoneNumberError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(CountryCodeError));
                RaisePropertyChanged(nameof(PostalCodeError));
                RaisePropertyChanged(nameof(CountryCode));
            }
        }

        /// <summary>
        /// The table is read only for a non-empty code; an empty code gives an empty name without a
        /// lookup.
        /// </summary>
        public string CountryName => !string.IsNullOrWhiteSpace(CountryCode) ?
            CountryRegionHelper.Countries[CountryCode] :
            string.Empty;

        public string FirstName
        {
            // Each text field below follows the same pattern. A blank stored value reads as empty,
            // and the setter compares against that normalized form. It writes into the address if
            // one is loaded, then refreshes the field's error and HasError before the field
            // itself.
            get => Address != null && !string.IsNullOrWhiteSpace(Address.FirstName) ? Address.FirstName : string.Empty;
            set
            {
                if (string.Equals(FirstName, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (Address != null)
                {
                    Address.FirstName = value;
                }

                RaisePropertyChanged(nameof(FirstNameError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(FirstName));
            }
        }

        public string LastName
        {
            get => Address != null && !string.IsNullOrWhiteSpace(Address.LastName) ? Address.LastName : string.Empty;
            set
            {
                if (string.Equals(LastName, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (Address != null)
                {
                    Address.LastName = value;
                }

                RaisePropertyChanged(nameof(LastNameError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(LastName));
            }
        }

        public string Email
        {
            get => Address != null && !string.IsNullOrWhiteSpace(Address.Email) ? Address.Email : string.Empty;
            set
            {
                if (string.Equals(Email, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (Address != null)
                {
                    Address.Email = value;
                }

                RaisePropertyChanged(nameof(EmailError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(Email));
            }
        }

        public string AddressLine1
        {
            get => Address != null && !string.IsNullOrWhiteSpace(Address.AddressLine1) ? Address.AddressLine1 : string.Empty;
            set
            {
                if (string.Equals(AddressLine1, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (Address != null)
                {
                    Address.AddressLine1 = value;
                }

                RaisePropertyChanged(nameof(AddressLine1Error));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(AddressLine1));
            }
        }

        public string AddressLine2
        {
            // The second address line has no error property and is not part of HasError, so it is
            // optional and raises only its own notification.
            get => Address != null && !string.IsNullOrWhiteSpace(Address.AddressLine2) ? Address.AddressLine2 : string.Empty;
            set
            {
                if (string.Equals(AddressLine2, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (Address != null)
                {
                    Address.AddressLine2 = value;
                }

                RaisePropertyChanged(nameof(AddressLine2));
            }
        }

        public string City
        {
            get => Address != null && !string.IsNullOrWhiteSpace(Address.City) ? Address.City : string.Empty;
            set
            {
                if (string.Equals(City, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (Address != null)
                {
                    Address.City = value;
                }

                RaisePropertyChanged(nameof(CityError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(City));
            }
        }

        /// <summary>
        /// True only for the United States and Canada keys, which are also the only two countries
        /// that get phone and postal format checks below.
        /// </summary>
        public bool CountryHasStateProvince =>
            CountryCode == CountryRegionHelper.UnitedStatesKey ||
            CountryCode == CountryRegionHelper.CanadaKey;

        public string StateProvinceTitle
        {
            get
            {
                // Picks the label for the region field: state for the United States, province for
                // Canada, and a combined title for any other country, including an empty code.
                if (CountryCode == CountryRegionHelper.UnitedStatesKey)
                {
                    return StringResources.AddressPageStateTitle;
                }
                else if (CountryCode == CountryRegionHelper.CanadaKey)
                {
                    return StringResources.AddressPageProvinceTitle;
                }
                else
                {
                    return StringResources.AddressPageStateProvinceTitle;
                }
            }
        }

        public string Region
        {
            get => Address != null && !string.IsNullOrWhiteSpace(Address.Region) ? Address.Region : string.Empty;
            set
            {
                if (string.Equals(Region, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (Address != null)
                {
                    Address.Region = value;
                }

                RaisePropertyChanged(nameof(RegionError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(Region));
            }
        }

        public string PostalCode
        {
            get => Address != null && !string.IsNullOrWhiteSpace(Address.PostalCode) ? Address.PostalCode : string.Empty;
            set
            {
                if (string.Equals(PostalCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (Address != null)
                {
                    Address.PostalCode = value;
                }

                RaisePropertyChanged(nameof(PostalCodeError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(PostalCode));
            }
        }

        public string PhoneNumber
        {
            get
            {
                // The stored number is kept unformatted. The display form is built on read only
                // for the United States and Canada, and other countries show the stored text as
                // is.
                if (Address == null || string.IsNullOrWhiteSpace(Address.PhoneNumber))
                {
                    return string.Empty;
                }

                if (CountryCode == CountryRegionHelper.UnitedStatesKey || CountryCode == CountryRegionHelper.CanadaKey)
                {
                    return PhoneNumberHelper.FormatPhoneNumberForDisplay(Address.PhoneNumber);
                }

                return Address.PhoneNumber;
            }
            set
            {
                // Incoming text is compared with the display form, so rebinding the same formatted
                // text does not rewrite the stored number.
                if (string.Equals(PhoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Display text is converted back before storing, so the address holds the
                // unformatted number. A null value stores nothing but still raises the
                // notifications.
                if (value != null)
                {
                    var unformatted = PhoneNumberHelper.FormatPhoneNumberFromDisplay(value);
                    Address.PhoneNumber = unformatted;
                }

                RaisePropertyChanged(nameof(PhoneNumberError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(PhoneNumber));
            }
        }

        public bool IsBillingAddress
        {
            // The billing and shipping flags are the membership of the two preference values in
            // PreferredAs; with no address both read false.
            get => Address != null ? Address.PreferredAs.Contains(CustomerAddress.BillingPreference) : false;
            set
            {
                if (IsBillingAddress == value)
                {
                    return;
                }

                if (Address != null)
                {
                    // Adding only when absent and removing only when present keeps this setter
                    // from ever adding a second copy of the preference.
                    if (value && !IsBillingAddress)
                    {
                        Address.PreferredAs.Add(CustomerAddress.BillingPreference);
                    }
                    else if (!value && IsBillingAddress)
                    {
                        Address.PreferredAs.Remove(CustomerAddress.BillingPreference);
                    }
                }

                RaisePropertyChanged(nameof(IsBillingAddress));
            }
        }

        public bool IsShippingAddress
        {
            get => Address != null ? Address.PreferredAs.Contains(CustomerAddress.ShippingPreference) : false;
            set
            {
                if (IsShippingAddress == value)
                {
                    return;
                }

                if (Address != null)
                {
                    if (value && !IsShippingAddress)
                    {
                        Address.PreferredAs.Add(CustomerAddress.ShippingPreference);
                    }
                    else if (!value && IsShippingAddress)
                    {
                        Address.PreferredAs.Remove(CustomerAddress.ShippingPreference);
                    }
                }

                RaisePropertyChanged(nameof(IsShippingAddress));
            }
        }

        /// <summary>
        /// Leaves without saving, but edits already written through the setters stay on the address
        /// object.
        /// </summary>
        public CommandEx CancelCommand =>
            cancelCommand ?? (cancelCommand = new CommandEx(async () =>
            {
                await GoBack();
            }));

        public CommandEx SaveCommand =>
            saveCommand ?? (saveCommand = new CommandEx(async () =>
            {
                // Validation runs before any network call; when an error is present, the user gets
                // an alert and nothing is sent.
                if (HasError)
                {
                    await dialogService.ShowAlertMessage(StringResources.AddressPageErrorDialogText, StringResources.AddressPageErrorDialogTitle);
                    return;
                }

                IProgressDialog progressDialog = null;
                var cts = new CancellationTokenSource();

                try
                {
                    var toastLabel = StringResources.TrackerNotifyProfileUpdating;
                    // Passing cts.Cancel as the dialog's cancel action means that cancelling the
                    // progress dialog also cancels the token given to the update call.
                    progressDialog = dialogService.Loading(toastLabel, cts.Cancel);
                    await customerProfileServiceClient.UpdateCustomerProfileAddress(Address, cts);
                    // Analytics tagging and navigation happen only after the update call completes
                    // without throwing.
                    App.Localytics.TagEvent(AnalyticsEventTags.CustomerAddressPage.TapSave);
                    await GoBack();
                }
                catch (Exception e)
                {
                    // Network failures get the connectivity message whether or not the user
                    // cancelled. Other failures show a generic message and are logged only when
                    // the token was not cancelled, so a user cancel that surfaces as a non-network
                    // exception shows nothing.
                    if (e.IsNetworkException())
                    {
                        await dialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToUpdateProfile);
                    }
                    else if (!cts.IsCancellationRequested)
                    {
                        await dialogService.AlertAsync(StringResources.TryAgainLater, StringResources.UnableToUpdateProfile);
                        this.Log().Warn(e, StringResources.AccountPageErrorUpdateText);
                    }
                }
                finally
                {
                    // Runs after success, error and cancellation alike, and hides the dialog only
                    // if it is still showing.
                    if (progressDialog.IsShowing)
                    {
                        progressDialog.Hide();
                    }
                }
            }));

        public CommandEx ShowCountriesCommand =>
            showCountriesCommand ?? (showCountriesCommand = new CommandEx(async () =>
            {
                App.Localytics.TagEvent(AnalyticsEventTags.CustomerAddressPage.TapChangeCountry);

                // The current code is passed along so the picker knows the existing choice. The
                // chosen value comes back as CountryRegionSelectionPageModelArgs through
                // OnNavigatedTo.
                var parms = new CountryRegionSelectionPageModelArgs()
                {
                    SelectionType = CountryRegionSelectionType.Country,
                    CurrentSelection = CountryCode
                };

                await this.NavigateTo<CountryRegionSelectionPageModel>(parms);
            }));

        public CommandEx ShowRegionsCommand =>
            showRegionsCommand ?? (showRegionsCommand = new CommandEx(async () =>
            {
                App.Localytics.TagEvent(AnalyticsEventTags.CustomerAddressPage.TapChangeRegion);

                // The country code goes along so the region picker works from the selected
                // country; with no country chosen it receives an empty string.
                var parms = new CountryRegionSelectionPageModelArgs()
                {
                    SelectionType = CountryRegionSelectionType.Region,
                    CurrentSelection = Region,
                    RegionCountryCode = CountryCode
                };

                await this.NavigateTo<CountryRegionSelectionPageModel>(parms);
            }));

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Forward navigation starts an edit, while backward navigation means a return from the
            // picker page.
            if (navEventArgs.Forward)
            {
                if (navEventArgs.Parameter is CustomerAddress parms)
                {
                    Address = parms;
                }
                else
                {
                    // Without an address parameter, a new address is created and given a fresh
                    // AddressId, with every other field left for the user to fill.
                    Address = new CustomerAddress
                    {
                        AddressId = Guid.NewGuid()
                    };
                }
            }
            else
            {
                if (navEventArgs.Parameter is CountryRegionSelectionPageModelArgs args)
                {
                    // Applying the selection through the setters raises the usual notifications,
                    // and a new country also clears the region. Any other selection type is
                    // ignored.
                    switch (args.SelectionType)
                    {
                        case CountryRegionSelectionType.Country:
                            CountryCode = args.CurrentSelection;
                            break;

                        case CountryRegionSelectionType.Region:
                            Region = args.CurrentSelection;
                            break;
                    }
                }
            }

            // The base handler is called in both directions, after the address has been loaded or
            // updated.
            return base.OnNavigatedTo(navEventArgs);
        }

        /// <summary>
        /// Each error property returns null when its field is valid and a message otherwise;
        /// HasError counts null or blank as valid.
        /// </summary>
        public string AddressLine1Error =>
            string.IsNullOrWhiteSpace(AddressLine1) ?
                StringResources.AddressPageRequiredError :
                null;

        public string CityError =>
            string.IsNullOrWhiteSpace(City) ?
                StringResources.AddressPageRequiredError :
                null;

        public string CountryCodeError =>
            string.IsNullOrWhiteSpace(CountryCode) ?
                StringResources.AddressPageRequiredError :
                null;

        public string EmailError
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Email))
                {
                    return StringResources.AddressPageRequiredError;
                }

                var emailRegex = new Regex(@"^(\D)+(\w)*((\.(\w)+)?)+@(\D)+(\w)*((\.(\D)+(\w)*)+)?(\.)[A-Za-z]{2,}$");
                if (!emailRegex.IsMatch(Email))
                {
                    return StringResources.AddressPageEmailFormatError;
                }

                return null;
            }
        }

        public string FirstNameError =>
            string.IsNullOrWhiteSpace(FirstName) ?
                StringResources.AddressPageRequiredError :
                null;

        public string LastNameError =>
            string.IsNullOrWhiteSpace(LastName) ?
                StringResources.AddressPageRequiredError :
                null;

        public string PhoneNumberError
        {
            get
            {
                if (string.IsNullOrWhiteSpace(PhoneNumber))
                {
                    return StringResources.AddressPageRequiredError;
                }

                // The format is checked only for the United States and Canada; any other country
                // needs just a non-blank number.
                if (CountryCode == CountryRegionHelper.UnitedStatesKey || CountryCode == CountryRegionHelper.CanadaKey)
                {
                    // Applied to the display form returned by PhoneNumber: ten digits with the
                    // first from 2 to 9, and optional hyphens after the third and sixth digit. So
                    // 212-555-0100 and 2125550100 pass, and 112-555-0100 fails.
                    var phoneRegex = new Regex(@"^[2-9]\d{2}-?\d{3}-?\d{4}$");
                    if (!phoneRegex.IsMatch(PhoneNumber))
                    {
                        return StringResources.AddressPagePhoneNumberFormatError;
                    }
                }

                return null;
            }
        }

        public string PostalCodeError
        {
            get
            {
                if (string.IsNullOrWhiteSpace(PostalCode))
                {
                    return StringResources.AddressPageRequiredError;
                }

                if (CountryCode == CountryRegionHelper.UnitedStatesKey || CountryCode == CountryRegionHelper.CanadaKey)
                {
                    // The five-digit pattern serves the United States and is replaced for Canada;
                    // 12345 passes and 12345-6789 fails.
                    var postalCodeRegex = new Regex(@"^\d{5}$");
                    if (CountryCode == CountryRegionHelper.CanadaKey)
                    {
                        // The Canadian form is letter, digit, letter, optional whitespace, then
                        // digit, letter, digit, with letters in either case and the first one from
                        // A to Y. K1A 0B1 and k1a0b1 pass, and Z1A 0B1 fails.
                        postalCodeRegex = new Regex(@"^[A-Ya-y]\d[A-Za-z]\s?\d[A-Za-z]\d$");
                    }

                    if (!postalCodeRegex.IsMatch(PostalCode))
                    {
                        return StringResources.AddressPagePostCodeFormatError;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Required for every country, not only where CountryHasStateProvince is true, and empty
        /// right after any country change.
        /// </summary>
        public string RegionError =>
            string.IsNullOrWhiteSpace(Region) ?
                StringResources.AddressPageRequiredError :
                null;

        /// <summary>
        /// Recomputed on every read from all nine error properties. The setters raise its
        /// notification so bound controls refresh, and SaveCommand reads it directly before sending
        /// anything.
        /// </summary>
        public bool HasError =>
                !string.IsNullOrWhiteSpace(CountryCodeError) ||
                !string.IsNullOrWhiteSpace(FirstNameError) ||
                !string.IsNullOrWhiteSpace(LastNameError) ||
                !string.IsNullOrWhiteSpace(EmailError) ||
                !string.IsNullOrWhiteSpace(AddressLine1Error) ||
                !string.IsNullOrWhiteSpace(CityError) ||
                !string.IsNullOrWhiteSpace(RegionError) ||
                !string.IsNullOrWhiteSpace(PostalCodeError) ||
                !string.IsNullOrWhiteSpace(PhoneNumberError);
    }
}
