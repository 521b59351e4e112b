/*
 * Backs the account profile page. On each navigation it loads the customer profile, rewrites its
 * phone numbers into stripped form and publishes it through CustomerProfile, whose setter
 * announces every bound property derived from it. The name and phone properties write straight
 * into that profile object and raise their own error and HasError notifications. SaveFieldCommand
 * sends one named field to the profile service only when that field's error property is empty, and
 * Done asks before leaving while any field is invalid. The progress dialog opened in OnNavigatedTo
 * is closed by the error helpers or at the end of that method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Customer;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Customer;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class CustomerProfilePageModel : PageModelBase
    {
        private readonly IUserDialogs dialogService;
        private readonly ICustomerProfileServiceClient customerProfileServiceClient;
        private readonly IAuthStateService authStateService;
        private readonly INavigationService navigationService;

        private CommandEx deleteAccountCommand;
        private CommandEx addAddressCommand;
        private CommandEx editAddressCommand;
        private CommandEx changePasswordCommand;
        private CommandEx doneCommand;
        private CommandEx saveFieldCommand;

        private IProgressDialog progressDialog;

        public CustomerProfilePageModel(
            IUserDialogs dialogService,
            ICustomerProfileServiceClient customerProfileServiceClient,
            INavigationService navigationService,
            IAuthStateService authStateService
        )
        {
            this.dialogService = dialogService;
            this.customerProfileServiceClient = customerProfileServiceClient;
            this.authStateService = authStateService;
            this.navigationService = navigationService;
        }

        public string PageTitle => StringResources.AccountPageTitle.SkuCasing();

        /// <summary>
        /// Single source for the name, phone and address properties; they read through it rather
        /// than keeping copies, so replacing it needs the notifications below.
        /// </summary>
        private CustomerProfile customerProfile;

        public CustomerProfile CustomerProfile
        {
            get => customerProfile;
            private set
            {
                // Skips notifications when the same profile is assigned again, as Equals reports
                // it.
                if (Equals(customerProfile, value))
                {
                    return;
                }

                customerProfile = value;
                RaisePropertyChanged(nameof(FirstName));
                RaisePropertyChanged(nameof(FirstNameError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(LastName));
                RaisePropertyChanged(nameof(LastNameError));
                RaisePropertyChanged(nameof(PhoneNumber));
                RaisePropertyChanged(nameof(PhoneNumberError));
                RaisePropertyChanged(nameof(Addresses));
                RaisePropertyChanged(nameof(CustomerProfile));
            }
        }

        private UserProfileDetail _authProfile;

        public UserProfileDetail AuthProfile
        {
            get => _authProfile;
            private set
            {
                if (Equals(_authProfile, value))
                {
                    return;
                }

                _authProfile = value;
                RaisePropertyChanged(nameof(Email));
                RaisePropertyChanged(nameof(AuthProfile));
            }
        }

        public string ChangePasswordText => StringResources.AccountPagePasswordChange;
        /// <summary>
        /// Falls back to an empty string while no auth profile is set, so ChangePasswordCommand and
        /// AddAddressCommand read "" rather than null.
        /// </summary>
        public string Email => AuthProfile == null || string.IsNullOrWhiteSpace(AuthProfile.Email) ? string.Empty : AuthProfile.Email;

        public string FirstName
        {
            // A whitespace-only stored name reads as empty, so FirstNameError reports it as
            // missing.
            get => CustomerProfile == null || string.IsNullOrWhiteSpace(CustomerProfile.FirstName) ? string.Empty : CustomerProfile.FirstName;
            set
            {
                // Compares against the normalized getter value, so with a stored "  " a binding
                // that sets "" returns here without any notifications.
                if(string.Equals(FirstName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // With no profile loaded the value is dropped, but notifications still fire, so
                // the field shows the getter's empty string again.
                if (CustomerProfile != null)
                {
                    CustomerProfile.FirstName = value;
                }

                RaisePropertyChanged(nameof(FirstNameError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(FirstName));
            }
        }

        public string LastName
        {
            get => CustomerProfile == null || string.IsNullOrWhiteSpace(CustomerProfile.LastName) ? string.Empty : CustomerProfile.LastName;
            set
            {
                if (string.Equals(LastName, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (CustomerProfile != null)
                {
                    CustomerProfile.LastName = value;
                }

                RaisePropertyChanged(nameof(LastNameError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(LastName));
            }
        }

        public string PhoneNumber
        {
            // The profile keeps the stripped form; only this getter converts it to display form.
            get => CustomerProfile != null && CustomerProfile.Phones.Any()
                ? CustomerProfile.ProfilePhoneNumber.FormatPhoneNumberForDisplay()
                : string.Empty;
            set
            {
                // Both sides are in display form here, so a binding echoing back the formatted
                // text stops early.
                if (string.Equals(PhoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Ignore empty setting if field was deleted.
                if (value == null)
                {
                }
                else if (CustomerProfile != null)
                {
                    var phoneStripped = value.FormatPhoneNumberFromDisplay();
                    // A stripped value longer than 10 characters is not stored; the notifications
                    // below still fire, so the field reverts to the previous number.
                    if (phoneStripped.Length <= 10)
                    {
                        CustomerProfile.ProfilePhoneNumber = phoneStripped;
                    }
                }

                RaisePropertyChanged(nameof(PhoneNumberError));
                RaisePropertyChanged(nameof(HasError));
                RaisePropertyChanged(nameof(PhoneNumber));
            }
        }

        /// <summary>
        /// Returns a fresh empty list when nothing is loaded, so bindings never receive null.
        /// </summary>
        public IList<CustomerAddress> Addresses => CustomerProfile == null || CustomerProfile.Addresses == null
            ? new List<CustomerAddress>()
            : CustomerProfile.AddressesOrderedByPreference;

        /// <summary>
        /// Opens the manage-account page as a normal push with reauthentication not bypassed.
        /// </summary>
        public CommandEx DeleteAccountCommand =>
            deleteAccountCommand ??
            (deleteAccountCommand = new CommandEx(async () => await navigationService.NavigateTo<ManageAccountPageModel>(new NavigationParameters { { "BypassReauth", false }, { "IsPresentedModally", false } })));

        public CommandEx DoneCommand =>
            doneCommand ??
            (doneCommand = new CommandEx(async () =>
                                         {
                                             // Nothing was loaded, so there is nothing to validate
                                             // and the page closes without the analytics tag.
                                             if (CustomerProfile == null)
                                             {
                                                 await GoBack();
                                                 return;
                                             }

                                             if (HasError)
                                             {
                                                 // The discard text is passed as the confirm button,
                                                 // so a true result means the user chose to leave
                                                 // with the invalid values.
                                                 if (await dialogService.ConfirmAsync(StringResources.AccountPageErrorDialogText, StringResources.AccountPageErrorDialogTitle, StringResources.AccountPageErrorDialogDiscard, StringResources.OkString))
                                                 {
                                                     App.Localytics.TagEvent(AnalyticsEventTags.CustomerProfilePage.TapDone);
                                                     await GoBack();
                                                 }
                                                 return;
                                             }

                                             App.Localytics.TagEvent(AnalyticsEventTags.CustomerProfilePage.TapDone);
                                             await GoBack();
                                         }));

        public CommandEx SaveFieldCommand =>
            saveFieldCommand ??
            (saveFieldCommand = new CommandEx(async @field =>
                                              {
                                                  // A new token source is made per save; the catch
                                                  // block checks it to decide whether a failure is
                                                  // reported.
                                                  var cts = new CancellationTokenSource();
                                                  try
                                                  {
                                                      // The command parameter names the property to save;
                                                      // a name that matches none of the three branches
                                                      // does nothing.
                                                      if (@field.ToString() == nameof(FirstName))
                                                      {
                                                          // A field with a validation error is not sent and no
                                                          // alert is shown, since the error text is already
                                                          // bound on the page.
                                                          if (!string.IsNullOrWhiteSpace(FirstNameError))
                                                          {
                                                              return;
                                                          }

                                                          if (CustomerProfile == null)
                                                          {
                                                              ShowUpdateError();
                                                              return;
                                                          }

                                                          await customerProfileServiceClient.UpdateCustomerProfileFirstName(CustomerProfile, cts);
                                                      }
                                                      else if (@field.ToString() == nameof(LastName))
                                                      {
                                                          if (!string.IsNullOrWhiteSpace(LastNameError))
                                                          {
                                                              return;
                                                          }

                                                          if (CustomerProfile == null)
                                                          {
                                                              ShowUpdateError();
                                                              return;
                                                          }

                                                          await customerProfileServiceClient.UpdateCustomerProfileLastName(CustomerProfile, cts);
                                                      }
                                                      else if (@field.ToString() == nameof(PhoneNumber))
                                                      {
                                                          if (!string.IsNullOrWhiteSpace(PhoneNumberError))
                                                          {
                                                              return;
                                                          }

                                                          if (CustomerProfile == null)
                                                          {
                                                              ShowUpdateError();
                                                              return;
                                                          }

                                                          await customerProfileServiceClient.UpdateCustomerProfilePhone(CustomerProfile, cts);
                                                      }
                                                  }
                                                  catch (Exception ex)
                                                  {
                                                      // Connectivity failures get their own alert and are
                                                      // not logged.
                                                      if (ex.IsNetworkException())
                                                      {
                                                          await dialogService.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToUpdateProfile);
                                                          return;
                                                      }

                                                      // Other failures are alerted and logged unless the
                                                      // token was cancelled.
                                                      if (!cts.IsCancellationRequested)
                                                      {
                                                          await dialogService.AlertAsync(StringResources.TryAgainLater, StringResources.UnableToUpdateProfile);
                                                          this.Log().Warn(ex, StringResources.AccountPageErrorUpdateText);
                                                      }
                                                  }
                                              }));

        public CommandEx ChangePasswordCommand => changePasswordCommand ?? (changePasswordCommand = new CommandEx(async () =>
        {
            ToastConfig toast;
            // Sends Email, which is an empty string when no auth profile is set.
            if (await customerProfileServiceClient.ChangePassword(Email))
            {
                toast = new ToastConfig(StringResources.ResetPasswordMessage);
            }
            else
            {
                toast = new ToastConfig(StringResources.UnableToResetPasswordMessage);
            }

            // The toast stays for 3500 ms whatever the result, and the tap is tagged either way.
            toast.SetDuration(3500);
            dialogService.Toast(toast);
            App.Localytics.TagEvent(AnalyticsEventTags.CustomerProfilePage.TapChangePassword);
        }));

        public CommandEx AddAddressCommand => addAddressCommand ?? (addAddressCommand = new CommandEx(async () =>
        {
            if (CustomerProfile != null)
            {
                // Prefills a new address with a fresh id and the profile's name, email and phone,
                // converting the phone back from display form to the stripped form the profile
                // stores.
                var address = new CustomerAddress
                {
                    AddressId = Guid.NewGuid(),
                    FirstName = FirstName,
                    LastName = LastName,
                    PhoneNumber = PhoneNumber.FormatPhoneNumberFromDisplay(),
                    Email = Email
                };

                await NavigateTo<CustomerAddressPageModel>(address);
            }
            else
            {
                ShowLoadError();
            }
        }));

        public CommandEx EditAddressCommand => editAddressCommand ?? (editAddressCommand = new CommandEx(async param =>
        {
            // Parameters that are not a CustomerAddress are ignored.
            if (param is CustomerAddress address)
            {
                await NavigateTo<CustomerAddressPageModel>(address);
            }
        }));

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            ShowProgressDialog();

            // The profile is reloaded on every arrival, including returns from the address page,
            // so edited addresses show up in Addresses.
            await InitProfileWithLocalProfile();

            // The auth profile is taken only on forward navigation; on a return the earlier
            // AuthProfile stays.
            if (navEventArgs.Forward)
            {
                var user = authStateService.CurrentAuthenticatedUser;
                if (user != null)
                {
                    AuthProfile = user.Profile;
                }
            }

            // May run after ShowLoadError has already hidden the dialog; HideProgressDialog then
            // does nothing.
            HideProgressDialog();
        }

        private async Task InitProfileWithLocalProfile()
        {
            try
            {
                var profile = await customerProfileServiceClient.GetCustomerProfile(false);
                if (profile != null)
                {
                    // Stores numbers in stripped form, the same form the PhoneNumber setter
                    // writes, so display formatting is applied only by the getter.
                    foreach (var phone in profile.Phones)
                    {
                        phone.PhoneNumber = phone.PhoneNumber.FormatPhoneNumberFromDisplay();
                    }

                    // Assigning the whole profile raises notifications for every derived field at
                    // once.
                    CustomerProfile = profile;
                }
                else
                {
                    // A null result is treated like a failed load; CustomerProfile keeps any
                    // earlier value.
                    ShowLoadError();
                }
            }
            catch (Exception ex)
            {
                // A failed load keeps any profile already loaded and shows the load alert. With no
                // profile, commands take their null-profile paths, and Done simply goes back.
                ShowLoadError();
                this.Log().Warn(ex, "Could not get Customer profile -- CustomerProfilePageModel.InitProfileWithLocalProfile");
            }
        }

        private void ShowLoadError()
        {
            // Closes the loading overlay first so the alert is not shown while it is still up.
            HideProgressDialog();
            dialogService.Alert(StringResources.AccountPageErrorLoadText, StringResources.AlertTitleError, StringResources.OkString);
        }

        private void ShowUpdateError()
        {
            HideProgressDialog();
            dialogService.Alert(StringResources.AccountPageErrorUpdateText, StringResources.AlertTitleError, StringResources.OkString);
        }

        private void HideProgressDialog()
        {
            // Does nothing when no dialog was created or it is already hidden, so callers can call
            // it repeatedly.
            if (progressDialog != null && progressDialog.IsShowing)
            {
                progressDialog.Hide();
            }
        }

        private void ShowProgressDialog()
        {
            // Shows the dialog at once with no cancel action and replaces any earlier reference.
            progressDialog = dialogService.Loading(StringResources.LoadingWithDots, null, null, true, null);
        }

        public string FirstNameError => string.IsNullOrWhiteSpace(FirstName)
            ? StringResources.AddressPageRequiredError
            : null;

        public string LastNameError => string.IsNullOrWhiteSpace(LastName)
            ? StringResources.AddressPageRequiredError
            : null;

        /// <summary>
        /// Phone is optional: empty yields no error, while both name properties report a missing
        /// value.
        /// </summary>
        public string PhoneNumberError
        {
            get
            {
                if (string.IsNullOrWhiteSpace(PhoneNumber))
                {
                    return null;
                }

                // Needs a first digit from 2 to 9, then 3, 3 and 4 digits with optional hyphens;
                // "212-555-0100" passes, "123-456-7890" fails on the leading 1.
                var regex = new Regex("^[2-9]\\d{2}-?\\d{3}-?\\d{4}$");
                if (!regex.IsMatch(PhoneNumber))
                {
                    return StringResources.AddressPagePhoneNumberFormatError;
                }

                return null;
            }
        }

        /// <summary>
        /// True if any of the three fields has an error; Done reads it before leaving.
        /// </summary>
        public bool HasError => !string.IsNullOrWhiteSpace(FirstNameError) ||
            !string.IsNullOrWhiteSpace(LastNameError) ||
            !string.IsNullOrWhiteSpace(PhoneNumberError);
    }
}
