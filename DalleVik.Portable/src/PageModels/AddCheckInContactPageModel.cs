/*
 * Backs a page for entering a new check-in contact or editing an existing one. It keeps first
 * name, last name, phone and email in bindable properties and turns them into a create or update
 * request on the contact service. OnNavigatingTo picks the mode: a CheckInContact argument loads a
 * stored record and snapshots its values as a baseline, while a navigation-parameter argument
 * starts a blank add with only a rider id. The field validators fill per-field error strings that
 * HasError reads, and the on-changed handlers compare the input with the baseline to toggle
 * IsEditContact and RequestVerificationIsEnabled. The verify, save and delete commands share the
 * CanExecute flag; each clears it while running and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// IsAddContact, IsFirstLoadEditContact and the four On...ChangeValidate baselines are the
    /// state the on-changed handlers read. In add mode the name handlers do nothing, and the phone
    /// and email handlers only drive RequestVerificationIsEnabled. In edit mode the handlers
    /// compare the current input against the baseline captured when the page was opened.
    /// </summary>
    public class AddCheckInContactPageModel : PageModelBase
    {
        /// <summary>
        /// This is the only entry placed in the Types list of a newly created contact; updates keep
        /// whatever Types the stored contact already has, because only names, phone and email are
        /// overwritten.
        /// </summary>
        private const string CheckIn = "CheckIn";

        /// <summary>
        /// The contact service does the lookup, create, update and delete calls; navigation,
        /// dialogs and the browser opener are used only on the exit, error and link paths.
        /// </summary>
        private readonly ICheckInContactService checkInContactService;
        private readonly INavigationService navigationService;
        private readonly IUserDialogs userDialogs;
        private readonly IXamarinEssentialsService xamarinEssentialsService;

        private CommandEx requestVerificationCommand;
        private CommandEx saveCommand;
        private CommandEx validateFirstNameCommand;
        private CommandEx validateFirstNameOnChangedCommand;
        private CommandEx validateLastNameOnChangedCommand;
        private CommandEx validatePhoneNumberOnChangedCommand;
        private CommandEx validateEmailOnChangedCommand;

        private CommandEx validateLastNameCommand;
        private CommandEx validatePhoneCommand;
        private CommandEx validateEmailCommand;
        private CommandEx deleteContactCommand;
        private string phoneNumber;
        /// <summary>
        /// Key of the contact being edited, copied from GuidKey in edit mode. It is passed to
        /// GetCheckInContact before every verify, save or delete, and this class never assigns it
        /// in add mode. When that lookup returns null, the verify command creates a new contact
        /// instead of updating one.
        /// </summary>
        private string contactId;
        private string firstName;
        private string lastName;
        private string email;
        private string firstNameError;
        private string lastNameError;
        private string phoneNumberError;
        private string emailError;
        /// <summary>
        /// The four On...ChangeValidate values hold the loaded contact's first name, last name,
        /// phone and email, with an absent phone or email stored as an empty string. They form the
        /// baseline every on-changed handler compares against and are not changed after loading.
        /// </summary>
        private string onFirstNameChangeValidate;
        private string onLastNameChangeValidate;
        private string onPhoneChangeValidate;
        private string onEmailChangeValidate;
        /// <summary>
        /// Starts as the add-page title; OnNavigatingTo replaces it with the edit title when a
        /// stored contact is opened.
        /// </summary>
        private string pageTitleText = StringResources.AddContactTitlePage;
        private string verificationInfo;
        private string verificationStatus;
        private string verificationRequestedText;
        private bool isEmailVerified;
        private bool isPhoneVerified;
        private bool isAddContact;
        /// <summary>
        /// CurrentEmail and CurrentPhoneNumber hold the last stored values. ValidateEmail and
        /// ValidatePhoneNumber compare the input against them to set ContactUpdated, and the phone
        /// value is moved forward to the new number once a change is seen.
        /// </summary>
        private string currentEmail;
        private string currentPhoneNumber;
        private bool contactUpdated;
        /// <summary>
        /// Starts true, so the verify, save and delete commands are enabled before any of them has
        /// run.
        /// </summary>
        private bool canExecute = true;
        /// <summary>
        /// Rider the contact belongs to, copied from the loaded contact or from the RiderId
        /// navigation parameter. It is set on newly created contacts and sent back as RiderId
        /// whenever the page returns to the contacts list.
        /// </summary>
        private string riderId;
        private bool requireSMSChargeConfirmation;
        /// <summary>
        /// True only while OnNavigatingTo copies a loaded contact into the properties. The
        /// on-changed handlers return early while it is set, so the loading assignments cannot
        /// toggle edit or verification state.
        /// </summary>
        private bool isFirstLoadEditContact;
        private bool requestVerificationIsEnabled;
        private bool isEditContact;
        private bool isSMSChargesConfirmed;
        private bool shouldShowSMSChargesConfirmationError;
        private CheckInContact checkInContact;

        public AddCheckInContactPageModel(
            ICheckInContactService checkInContactService,
            INavigationService navigationService,
            IUserDialogs userDialogs,
            IXamarinEssentialsService xamarinEssentialsService)
        {
            this.checkInContactService = checkInContactService;
            this.navigationService = navigationService;
            this.userDialogs = userDialogs;
            this.xamarinEssentialsService = xamarinEssentialsService;
        }

        public string ContactId
        {
            get => contactId;
            set
            {
                // Ordinal comparison makes the setter a no-op for an identical string, so no
                // change notification is raised. The other string properties follow the same
                // pattern, and the bool properties use ==.
                if (string.Equals(contactId, value, StringComparison.Ordinal))
                {
                    return;
                }

                contactId = value;
                RaisePropertyChanged(() => ContactId);
            }
        }

        public string FirstName
        {
            get => firstName;
            set
            {
                if (string.Equals(firstName, value, StringComparison.Ordinal))
                {
                    return;
                }

                firstName = value;
                // Besides FirstName itself, notifications are raised for the first-name validation
                // command and for all four on-changed validation commands, so bindings to those
                // command properties are refreshed whenever the name changes. LastName, Email and
                // PhoneNumber do the same for their own commands.
                RaisePropertyChanged(() => ValidateFirstNameCommand);
                RaisePropertyChanged(() => ValidateFirstNameOnChangedCommand);
                RaisePropertyChanged(() => ValidateLastNameOnChangedCommand);
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);
                RaisePropertyChanged(() => FirstName);
            }
        }

        public string FirstNameError
        {
            get => firstNameError;
            set
            {
                if (string.Equals(firstNameError, value, StringComparison.Ordinal))
                {
                    return;
                }

                firstNameError = value;
                // HasError is notified together with the field error because it is derived from
                // all four error strings and has no backing field of its own.
                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => FirstNameError);
            }
        }

        public string LastNameError
        {
            get => lastNameError;
            set
            {
                if (string.Equals(lastNameError, value, StringComparison.Ordinal))
                {
                    return;
                }

                lastNameError = value;
                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => LastNameError);
            }
        }

        public string PhoneNumberError
        {
            get => phoneNumberError;
            set
            {
                if (string.Equals(phoneNumberError, value, StringComparison.Ordinal))
                {
                    return;
                }

                phoneNumberError = value;
                // The email validation command is notified as well, because ValidateEmail reads
                // and rewrites PhoneNumberError when it clears the shared 'mobile or email
                // required' message.
                RaisePropertyChanged(() => ValidateEmailCommand);
                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => PhoneNumberError);
            }
        }

        public string EmailError
        {
            get => emailError;
            set
            {
                if (string.Equals(emailError, value, StringComparison.Ordinal))
                {
                    return;
                }

                emailError = value;
                // The phone validation command is notified too, because ValidatePhoneNumber reads
                // and rewrites EmailError when it clears the shared required message.
                RaisePropertyChanged(() => ValidatePhoneCommand);
                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => EmailError);
            }
        }

        public string LastName
        {
            get => lastName;
            set
            {
                if (string.Equals(lastName, value, StringComparison.Ordinal))
                {
                    return;
                }

                lastName = value;
                RaisePropertyChanged(() => ValidateLastNameCommand);
                RaisePropertyChanged(() => ValidateFirstNameOnChangedCommand);
                RaisePropertyChanged(() => ValidateLastNameOnChangedCommand);
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);

                RaisePropertyChanged(() => LastName);
            }
        }

        public string Email
        {
            get => email;
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal))
                {
                    return;
                }

                email = value;
                RaisePropertyChanged(() => ValidatePhoneCommand);
                RaisePropertyChanged(() => ValidateEmailCommand);
                RaisePropertyChanged(() => ValidateFirstNameOnChangedCommand);
                RaisePropertyChanged(() => ValidateLastNameOnChangedCommand);
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);
                // CheckSMSChargesCommand is also notified. That property builds a new command on
                // every read, so bindings receive a fresh instance.
                RaisePropertyChanged(() => CheckSMSChargesCommand);

                RaisePropertyChanged(() => Email);
            }
        }

        public string OnFirstNameChangeValidate
        {
            get => onFirstNameChangeValidate;
            set
            {
                if (string.Equals(onFirstNameChangeValidate, value, StringComparison.Ordinal))
                {
                    return;
                }

                onFirstNameChangeValidate = value;
                RaisePropertyChanged(() => ValidateFirstNameOnChangedCommand);
                RaisePropertyChanged(() => ValidateLastNameOnChangedCommand);
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);

                RaisePropertyChanged(() => OnFirstNameChangeValidate);
            }
        }

        public string OnLastNameChangeValidate
        {
            get => onLastNameChangeValidate;
            set
            {
                if (string.Equals(onLastNameChangeValidate, value, StringComparison.Ordinal))
                {
                    return;
                }

                onLastNameChangeValidate = value;
                RaisePropertyChanged(() => ValidateFirstNameOnChangedCommand);
                RaisePropertyChanged(() => ValidateLastNameOnChangedCommand);
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);
                RaisePropertyChanged(() => OnLastNameChangeValidate);
            }
        }

        public string OnPhoneChangeValidate
        {
            get => onPhoneChangeValidate;
            set
            {
                if (string.Equals(onPhoneChangeValidate, value, StringComparison.Ordinal))
                {
                    return;
                }

                onPhoneChangeValidate = value;
                RaisePropertyChanged(() => ValidateFirstNameOnChangedCommand);
                RaisePropertyChanged(() => ValidateLastNameOnChangedCommand);
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);
                RaisePropertyChanged(() => OnPhoneChangeValidate);
            }
        }

        public string OnEmailChangeValidate
        {
            get => onEmailChangeValidate;
            set
            {
                if (string.Equals(onEmailChangeValidate, value, StringComparison.Ordinal))
                {
                    return;
                }

                onEmailChangeValidate = value;
                RaisePropertyChanged(() => ValidateFirstNameOnChangedCommand);
                RaisePropertyChanged(() => ValidateLastNameOnChangedCommand);
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);
                RaisePropertyChanged(() => OnEmailChangeValidate);
            }
        }

        public string PageTitleText
        {
            get => pageTitleText;
            set
            {
                if (string.Equals(pageTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                pageTitleText = value;
                RaisePropertyChanged(() => PageTitleText);
            }
        }

        public string VerificationInfo
        {
            get => verificationInfo;
            set
            {
                if (string.Equals(verificationInfo, value, StringComparison.Ordinal))
                {
                    return;
                }

                verificationInfo = value;
                RaisePropertyChanged(() => VerificationInfo);
            }
        }

        public string VerificationStatus
        {
            get => verificationStatus;
            set
            {
                if (string.Equals(verificationStatus, value, StringComparison.Ordinal))
                {
                    return;
                }

                verificationStatus = value;
                RaisePropertyChanged(() => VerificationStatus);
            }
        }

        public string VerificationRequestedText
        {
            get => verificationRequestedText;
            set
            {
                if (string.Equals(verificationRequestedText, value, StringComparison.Ordinal))
                {
                    return;
                }

                verificationRequestedText = value;
                RaisePropertyChanged(() => VerificationRequestedText);
            }
        }

        public bool IsEmailVerified
        {
            get => isEmailVerified;
            set
            {
                if (isEmailVerified == value)
                {
                    return;
                }

                isEmailVerified = value;
                RaisePropertyChanged(() => IsEmailVerified);
            }
        }

        public bool IsPhoneVerified
        {
            get => isPhoneVerified;
            set
            {
                if (isPhoneVerified == value)
                {
                    return;
                }

                isPhoneVerified = value;
                RaisePropertyChanged(() => IsPhoneVerified);
            }
        }

        public bool IsAddContact
        {
            get => isAddContact;
            set
            {
                if (isAddContact == value)
                {
                    return;
                }

                isAddContact = value;
                // Switching mode notifies all four on-changed commands, whose handlers branch on
                // IsAddContact.
                RaisePropertyChanged(() => ValidateFirstNameOnChangedCommand);
                RaisePropertyChanged(() => ValidateLastNameOnChangedCommand);
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);
                RaisePropertyChanged(() => IsAddContact);
            }
        }

        public string CurrentEmail
        {
            get => currentEmail;
            set
            {
                if (string.Equals(currentEmail, value, StringComparison.Ordinal))
                {
                    return;
                }

                currentEmail = value;
                // Notifies the email validation command, since ValidateEmail compares Email with
                // CurrentEmail to set ContactUpdated.
                RaisePropertyChanged(() => ValidateEmailCommand);
                RaisePropertyChanged(() => CurrentEmail);
            }
        }

        public string CurrentPhoneNumber
        {
            get => currentPhoneNumber;
            set
            {
                if (string.Equals(currentPhoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                currentPhoneNumber = value;
                RaisePropertyChanged(() => ValidatePhoneCommand);
                RaisePropertyChanged(() => CurrentPhoneNumber);
            }
        }

        public bool ContactUpdated
        {
            get => contactUpdated;
            set
            {
                if (contactUpdated == value)
                {
                    return;
                }

                contactUpdated = value;
                RaisePropertyChanged(() => ContactUpdated);
            }
        }

        public bool CanExecute
        {
            get => canExecute;
            set
            {
                if (canExecute == value)
                {
                    return;
                }

                canExecute = value;
                // Notifies the three command properties that use CanExecuteCommand, so their
                // bindings are refreshed. The flag is flipped only at the start and in the finally
                // block of those commands.
                RaisePropertyChanged(() => RequestVerificationCommand);
                RaisePropertyChanged(() => SaveCommand);
                RaisePropertyChanged(() => DeleteContactCommand);
                RaisePropertyChanged(() => CanExecute);
            }
        }

        /// <summary>
        /// Set when ValidatePhoneNumber sees a non-empty phone, and cleared when the phone is empty
        /// or removed. While it is true and IsSMSChargesConfirmed is false, verify and save stop
        /// before calling the service.
        /// </summary>
        public bool RequireSMSChargeConfirmation
        {
            get => requireSMSChargeConfirmation;
            set
            {
                if (requireSMSChargeConfirmation == value)
                {
                    return;
                }

                requireSMSChargeConfirmation = value;
                RaisePropertyChanged(() => RequireSMSChargeConfirmation);
            }
        }

        public bool IsFirstLoadEditContact
        {
            get => isFirstLoadEditContact;
            set
            {
                if (isFirstLoadEditContact == value)
                {
                    return;
                }

                isFirstLoadEditContact = value;
                RaisePropertyChanged(() => ValidateFirstNameOnChangedCommand);
                RaisePropertyChanged(() => ValidateLastNameOnChangedCommand);
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);
                RaisePropertyChanged(() => IsFirstLoadEditContact);
            }
        }

        /// <summary>
        /// A plain bindable flag that is not part of CanExecuteCommand, so it does not gate the
        /// verify command itself.
        /// </summary>
        public bool RequestVerificationIsEnabled
        {
            get => requestVerificationIsEnabled;
            set
            {
                if (requestVerificationIsEnabled == value)
                {
                    return;
                }

                requestVerificationIsEnabled = value;
                RaisePropertyChanged(() => RequestVerificationIsEnabled);
            }
        }

        /// <summary>
        /// Each of these commands is created on first read and cached in its field, so repeated
        /// reads return the same instance.
        /// </summary>
        public CommandEx ValidateFirstNameCommand =>
            validateFirstNameCommand ??= new CommandEx(ValidateFirstName);

        public CommandEx ValidateLastNameCommand =>
            validateLastNameCommand ??= new CommandEx(ValidateLastName);

        public CommandEx ValidatePhoneCommand =>
            validatePhoneCommand ??= new CommandEx(() => ValidatePhoneNumber());

        public CommandEx ValidateEmailCommand =>
            validateEmailCommand ??= new CommandEx(() => ValidateEmail());

        public CommandEx ValidateFirstNameOnChangedCommand =>
            validateFirstNameOnChangedCommand ??= new CommandEx(ValidateFirstNameOnChanged);

        public CommandEx ValidateLastNameOnChangedCommand =>
            validateLastNameOnChangedCommand ??= new CommandEx(ValidateLastNameOnChanged);

        public CommandEx ValidatePhoneNumberOnChangedCommand =>
            validatePhoneNumberOnChangedCommand ??= new CommandEx(ValidatePhoneNumberOnChanged);

        public CommandEx ValidateEmailOnChangedCommand =>
            validateEmailOnChangedCommand ??= new CommandEx(ValidateEmailOnChanged);

        /// <summary>
        /// RequestVerification, Save and DeleteContact share CanExecuteCommand, so while any one of
        /// them runs, all three report that they cannot execute.
        /// </summary>
        public CommandEx RequestVerificationCommand =>
            requestVerificationCommand ??=
                new CommandEx(RequestVerificationCommandAsync, CanExecuteCommand);

        public CommandEx SaveCommand => saveCommand ??= new CommandEx(SaveCommandAsync, CanExecuteCommand);

        public CommandEx DeleteContactCommand =>
            deleteContactCommand ??= new CommandEx(DeleteContactCommandAsync, CanExecuteCommand);

        /// <summary>
        /// Unlike the commands above, these four getters build a new CommandEx on every read
        /// instead of caching one.
        /// </summary>
        public System.Windows.Input.ICommand BackButtonCommand =>
            new CommandEx(NavigateBackAsync);

        public System.Windows.Input.ICommand TermsAndConditionCommand =>
            new CommandEx(OpenTermsAndConditionLink);

        public System.Windows.Input.ICommand PrivacyNoticeCommand =>
            new CommandEx(OpenPrivacyNoticeLink);

        public System.Windows.Input.ICommand CheckSMSChargesCommand =>
            new CommandEx(CheckSMSCharges);

        public bool CanExecuteCommand()
        {
            return CanExecute;
        }

        /// <summary>
        /// Empty or whitespace-only error strings count as no error. The validators therefore clear
        /// a field either with null or, for the shared required message, with string.Empty, and
        /// both make HasError false for that field.
        /// </summary>
        public bool HasError => !string.IsNullOrWhiteSpace(FirstNameError) ||
                                !string.IsNullOrWhiteSpace(LastNameError) ||
                                !string.IsNullOrWhiteSpace(PhoneNumberError) ||
                                !string.IsNullOrWhiteSpace(EmailError);

        /// <summary>
        /// Set by the on-changed handlers, true when only a name differs from the baseline, and
        /// reset during loading. It also notifies the phone validation command.
        /// </summary>
        public bool IsEditContact
        {
            get => isEditContact;
            set
            {
                if (isEditContact == value)
                {
                    return;
                }

                isEditContact = value;
                RaisePropertyChanged(() => ValidatePhoneCommand);
                RaisePropertyChanged(() => IsEditContact);
            }
        }

        /// <summary>
        /// Cleared whenever ValidatePhoneNumber sees a changed or emptied phone. It is set to true
        /// when a stored contact is loaded, so an already stored number does not need the charge
        /// confirmation again.
        /// </summary>
        public bool IsSMSChargesConfirmed
        {
            get => isSMSChargesConfirmed;
            set
            {
                if (isSMSChargesConfirmed == value)
                {
                    return;
                }

                isSMSChargesConfirmed = value;
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);
                RaisePropertyChanged(() => CheckSMSChargesCommand);
                RaisePropertyChanged(() => IsSMSChargesConfirmed);
            }
        }

        public bool ShouldShowSMSChargesConfirmationError
        {
            get => shouldShowSMSChargesConfirmationError;
            set
            {
                if (shouldShowSMSChargesConfirmationError == value)
                {
                    return;
                }

                shouldShowSMSChargesConfirmationError = value;
                RaisePropertyChanged(() => ShouldShowSMSChargesConfirmationError);
            }
        }

        public CheckInContact CheckInContact
        {
            get => checkInContact;
            private set
            {
                if (Equals(checkInContact, value))
                {
                    return;
                }

                checkInContact = value;
                RaisePropertyChanged(() => CheckInContact);
            }
        }

        public string PhoneNumber
        {
            // The field stores the number in the form produced by
            // FormatPhoneNumberFromContactsDisplay, and the getter converts it to display form on
            // every read. Code that needs the stored form, such as request building and the
            // baseline comparisons, converts the getter's result back again.
            get => phoneNumber.FormatPhoneNumberForContactsDisplay();
            set
            {
                if (string.Equals(phoneNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                // A null value is ignored and the field keeps its previous content; OnNavigatingTo
                // passes string.Empty instead of null for a contact without a phone.
                if (value == null)
                {
                    return;
                }

                var formattedNumber = value.FormatPhoneNumberFromContactsDisplay();
                // Input whose converted form is longer than 12 characters is dropped without any
                // notification, which caps the number length; the stored value stays as it was.
                if (formattedNumber.Length > 12)
                {
                    return;
                }

                phoneNumber = formattedNumber;
                RaisePropertyChanged(() => ValidatePhoneCommand);
                RaisePropertyChanged(() => ValidateEmailCommand);
                RaisePropertyChanged(() => ValidateFirstNameOnChangedCommand);
                RaisePropertyChanged(() => ValidateLastNameOnChangedCommand);
                RaisePropertyChanged(() => ValidatePhoneNumberOnChangedCommand);
                RaisePropertyChanged(() => ValidateEmailOnChangedCommand);
                RaisePropertyChanged(() => CheckSMSChargesCommand);
                RaisePropertyChanged(() => PhoneNumber);
            }
        }

        /// <summary>
        /// Fixed title built from AccountPageTitle, independent of PageTitleText.
        /// </summary>
        public string PageTitle => StringResources.AccountPageTitle.SkuCasing();

        /// <summary>
        /// Validates all four fields. It then creates the contact if the lookup by ContactId finds
        /// nothing, or updates the found record otherwise. On success it closes the modal and
        /// returns to the contacts list; on a failed result it maps the duplicate flags to field
        /// errors. Any exception is logged and shown as a generic alert, and CanExecute is restored
        /// in every case.
        /// </summary>
        private async Task RequestVerificationCommandAsync()
        {
            try
            {
                // Cleared before validation so a second tap cannot start a parallel request. The
                // early returns below still reach the finally block that re-enables it.
                CanExecute = false;
                // All four validators run even if an earlier one fails, so every field shows its
                // error at once before HasError is checked.
                ValidateFirstName();
                ValidateLastName();
                ValidatePhoneNumber();
                ValidateEmail();

                if (HasError)
                {
                    return;
                }

                // A phone that passed validation sets RequireSMSChargeConfirmation. Without the
                // user's confirmation the request stops here and the confirmation error flag is
                // raised. Save checks the same condition but does not raise the flag.
                if (!IsSMSChargesConfirmed && RequireSMSChargeConfirmation)
                {
                    ShouldShowSMSChargesConfirmationError = true;
                    return;
                }

                // The stored record is read again here rather than taken from the navigation
                // argument, so the confirmation dates come from the service's current copy.
                var contactResult = await checkInContactService.GetCheckInContact(ContactId);

                // An empty field leaves phone or email null. The update then writes null, which
                // removes that channel from the stored contact.
                CheckInContactPhone phone = null;
                CheckInContactEmail email = null;
                if (!string.IsNullOrEmpty(PhoneNumber))
                {
                    // The confirmation send and received dates are copied from the stored phone,
                    // so changing the number in an update keeps the old dates; for a new contact
                    // both are null. The value is converted back from display form before sending.
                    phone = new CheckInContactPhone
                    {
                        ConfirmationSendDate = contactResult?.Phone?.ConfirmationSendDate,
                        ConfirmationReceivedDate = contactResult?.Phone?.ConfirmationReceivedDate,
                        Value = PhoneNumber.FormatPhoneNumberFromContactsDisplay(),
                    };
                }

                if (!string.IsNullOrEmpty(Email))
                {
                    // Built the same way as the phone: the stored confirmation dates are kept, and
                    // the email is sent as typed.
                    email = new CheckInContactEmail
                    {
                        ConfirmationSendDate = contactResult?.Email?.ConfirmationSendDate,
                        ConfirmationReceivedDate = contactResult?.Email?.ConfirmationReceivedDate,
                        Value = Email,
                    };
                }

                CheckInContactResult checkInContactResult = null;
                var navigationParameters = new NavigationParameters
                {
                    { "RiderId", riderId },
                };

                if (contactResult == null)
                {
                    var request = new CheckInContact
                    {
                        FirstName = FirstName,
                        LastName = LastName,
                        RiderId = riderId,
                        Types = new List<string> { CheckIn },
                        Phone = phone,
                        Email = email,
                    };
                    checkInContactResult = await checkInContactService.CreateCheckInContact(request);
                }
                else
                {
                    // Only the names, phone and email are overwritten on the fetched object; its
                    // key, rider and types are sent back unchanged.
                    contactResult.FirstName = FirstName;
                    contactResult.LastName = LastName;
                    contactResult.Phone = phone;
                    contactResult.Email = email;
                    checkInContactResult = await checkInContactService.UpdateCheckInContact(contactResult);
                }

                // Success pops the modal first and then goes back to CheckInContactsPageModel with
                // the rider id, so the list page receives RiderId again.
                if (checkInContactResult.Succeeded)
                {
                    await navigationService.PopModal();
                    await navigationService.GoBackTo<CheckInContactsPageModel>(navigationParameters, false);
                }
                else
                {
                    // Email and phone duplicates are checked independently, so one response can
                    // set an error on both fields; the page stays open for correction.
                    if (checkInContactResult.IsEmailUsed)
                    {
                        EmailError = StringResources.CheckInContactDupeEmail;
                    }

                    if (checkInContactResult.IsPhoneUsed)
                    {
                        PhoneNumberError = StringResources.CheckInContactDupePhone;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged through Splat's Log() extension; the user then sees one generic message
                // whatever failed.
                this.Log().Error(ex, "Failed to create CheckIn Contact");

                await userDialogs.ShowAlertMessage(StringResources.CheckInContactErrorMessage);
            }
            finally
            {
                CanExecute = true;
            }
        }

        /// <summary>
        /// Edit-mode counterpart of the verify command, with the same validation and request
        /// building. It always updates the contact returned by GetCheckInContact and never creates
        /// one.
        /// </summary>
        private async Task SaveCommandAsync()
        {
            try
            {
                CanExecute = false;
                ValidateFirstName();
                ValidateLastName();
                ValidatePhoneNumber();
                ValidateEmail();

                // Unlike RequestVerificationCommandAsync, a missing SMS confirmation ends here
                // without setting ShouldShowSMSChargesConfirmationError.
                if (HasError || (!IsSMSChargesConfirmed && RequireSMSChargeConfirmation))
                {
                    return;
                }

                var contactResult = await checkInContactService.GetCheckInContact(ContactId);

                CheckInContactPhone phone = null;
                CheckInContactEmail email = null;

                if (!string.IsNullOrEmpty(PhoneNumber))
                {
                    phone = new CheckInContactPhone
                    {
                        ConfirmationSendDate = contactResult?.Phone?.ConfirmationSendDate,
                        ConfirmationReceivedDate = contactResult?.Phone?.ConfirmationReceivedDate,
                        Value = PhoneNumber.FormatPhoneNumberFromContactsDisplay(),
                    };
                }

                if (!string.IsNullOrEmpty(Email))
                {
                    email = new CheckInContactEmail
                    {
                        ConfirmationSendDate = contactResult?.Email?.ConfirmationSendDate,
                        ConfirmationReceivedDate = contactResult?.Email?.ConfirmationReceivedDate,
                        Value = Email,
                    };
                }

                // Requires that the lookup found a contact, because the fetched object is edited
                // in place with no null check; only names, phone and email change.
                contactResult.FirstName = FirstName;
                contactResult.LastName = LastName;
                contactResult.Phone = phone;
                contactResult.Email = email;
                var navigationParameters = new NavigationParameters
                {
                    { "RiderId", riderId },
                };
                // Navigation back follows only a successful update.
                var checkInContactResult = await checkInContactService.UpdateCheckInContact(contactResult);
                // On failure the duplicate flags become field errors and the method returns,
                // leaving the modal open.
                if (!checkInContactResult.Succeeded)
                {
                    if (checkInContactResult.IsEmailUsed)
                    {
                        EmailError = StringResources.CheckInContactDupeEmail;
                    }

                    if (checkInContactResult.IsPhoneUsed)
                    {
                        PhoneNumberError = StringResources.CheckInContactDupePhone;
                    }

                    return;
                }

                await navigationService.PopModal();
                await navigationService.GoBackTo<CheckInContactsPageModel>(navigationParameters, false);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to save CheckIn Contact");

                await userDialogs.ShowAlertMessage(StringResources.CheckInContactErrorMessage);
            }
            finally
            {
                CanExecute = true;
            }
        }

        /// <summary>
        /// Opens a confirmation popup instead of deleting directly. The popup gets the message
        /// text, the button labels and two commands built here, and the delete itself runs only
        /// through the confirm command.
        /// </summary>
        private async Task DeleteContactCommandAsync()
        {
            // This try has no catch, so an exception from GetCheckInContact or from the popup
            // navigation propagates to the caller after the finally block restores CanExecute.
            try
            {
                CanExecute = false;
                var contactResult = await checkInContactService.GetCheckInContact(ContactId);
                var selectedContact = contactResult;
                // With no stored contact there is nothing to delete, so the method returns without
                // showing a popup.
                if (selectedContact is null)
                {
                    return;
                }

                // string.Format inserts the contact's FullName into the DeleteCheckInContactText
                // template to build the popup message.
                var navigationParameters = new NavigationParameters
                {
                    {
                        "PageText",
                        string.Format(
                            StringResources.DeleteCheckInContactText,
                            selectedContact.FullName)
                    },
                    {
                        "ConfirmText", StringResources.CheckInContactDeleteButtonText
                    },
                    {
                        "CancelText", StringResources.CheckInContactCancelButtontext
                    },
                    {
                        "ConfirmCommand",
                        new CommandEx(async () =>
                        {
                            // The loading overlay is shown before the try so that the finally
                            // block can always hide it, whether the delete succeeded or threw.
                            userDialogs.ShowLoading(StringResources.LoadingWithDots);

                            try
                            {
                                await checkInContactService.DeleteCheckInContact(
                                    selectedContact);

                                var addCheckinParam = new NavigationParameters
                                {
                                    { "RiderId", riderId },
                                };
                                // After a successful delete the modal is closed and the list page
                                // is given RiderId, matching the other exit paths.
                                await this.navigationService.PopModal();
                                await this.navigationService.GoBackTo<CheckInContactsPageModel>(
                                    addCheckinParam,
                                    false);
                            }
                            catch (Exception e)
                            {
                                // Delete failures are only logged at Info level and no alert is
                                // shown; the finally block still closes the popup.
                                this.Log().Info(e, "Error deleting CheckIn Contact");
                            }
                            finally
                            {
                                // Runs on success and on failure, so the popup is always closed
                                // and the overlay hidden.
                                await this.navigationService.PopPopupAsync();
                                userDialogs.HideLoading();
                            }
                        })
                    },
                    {
                        "CancelCommand", new CommandEx(async () =>
                        {
                            // Cancel only closes the popup and leaves the contact and the page
                            // state untouched.
                            await this.navigationService.PopPopupAsync();
                        })
                    },
                };

                await navigationService.NavigateToPopup<RideCommandDefaultPopupPageModel>(
                    navigationParameters);
            }
            finally
            {
                // CanExecute is restored once NavigateToPopup completes; the confirm and cancel
                // commands never touch it.
                CanExecute = true;
            }
        }

        /// <summary>
        /// Same exit as a successful save: close the modal, then return to the contacts list with
        /// the rider id. Nothing is saved.
        /// </summary>
        private async Task NavigateBackAsync()
        {
            await navigationService.PopModal();
            var navigationParameters = new NavigationParameters
            {
                { "RiderId", riderId },
            };
            await navigationService.GoBackTo<CheckInContactsPageModel>(navigationParameters, false);
        }

        /// <summary>
        /// Opens the SMS terms address from AppConfig through the essentials wrapper.
        /// </summary>
        private async Task OpenTermsAndConditionLink()
        {
            await xamarinEssentialsService.BrowserOpenAsync(AppConfig.SMSTermsAndConditionUrl);
        }

        private async Task OpenPrivacyNoticeLink()
        {
            await xamarinEssentialsService.BrowserOpenAsync(AppConfig.PrivacyNoticeUrl);
        }

        private void CheckSMSCharges()
        {
            ShouldShowSMSChargesConfirmationError = !IsSMSChargesConfirmed;

            if (IsSMSChargesConfirmed)
            {
                RequestVerificationIsEnabled = true;
            }
            else if (!string.IsNullOrWhiteSpace(Email) && string.IsNullOrWhiteSpace(PhoneNumber.FormatPhoneNumberFromDisplay()))
            {
                return;
            }
            else
            {
                RequestVerificationIsEnabled = false;
            }
        }

        /// <summary>
        /// Edit mode only. IsEditContact becomes true when either name differs from the baseline
        /// while phone and email still match it, with the email compared case-insensitively.
        /// Example: baseline first name 'Jo' and input 'Joe' with phone and email unchanged gives
        /// true; also changing the email gives false.
        /// </summary>
        private void ValidateFirstNameOnChanged()
        {
            if (IsAddContact || IsFirstLoadEditContact)
            {
                return;
            }

            var phone = PhoneNumber.FormatPhoneNumberFromContactsDisplay();
            if ((FirstName != OnFirstNameChangeValidate || LastName != OnLastNameChangeValidate) &&
                phone == OnPhoneChangeValidate &&
                Email.Equals(OnEmailChangeValidate, StringComparison.InvariantCultureIgnoreCase))
            {
                IsEditContact = true;
            }
            else
            {
                IsEditContact = false;
            }
        }

        /// <summary>
        /// Same test as ValidateFirstNameOnChanged with the two name comparisons swapped, so both
        /// handlers give the same result for the same input.
        /// </summary>
        private void ValidateLastNameOnChanged()
        {
            if (IsAddContact || IsFirstLoadEditContact)
            {
                return;
            }

            var phone = PhoneNumber.FormatPhoneNumberFromContactsDisplay();
            if ((LastName != OnLastNameChangeValidate || FirstName != OnFirstNameChangeValidate) &&
                phone == OnPhoneChangeValidate &&
                Email.Equals(OnEmailChangeValidate, StringComparison.InvariantCultureIgnoreCase))
            {
                IsEditContact = true;
            }
            else
            {
                IsEditContact = false;
            }
        }

        /// <summary>
        /// In add mode this handler only decides whether verification can be requested. In edit
        /// mode it also updates IsEditContact and drops the SMS disclaimer requirement when the
        /// phone is emptied.
        /// </summary>
        private void ValidatePhoneNumberOnChanged()
        {
            if (IsFirstLoadEditContact)
            {
                return;
            }

            // Add mode: an empty phone with an email enables verification; both empty clears the
            // confirmation and disables it; both filled follows IsSMSChargesConfirmed. A phone
            // with no email matches no branch and leaves RequestVerificationIsEnabled unchanged.
            if (IsAddContact)
            {
                if (string.IsNullOrWhiteSpace(PhoneNumber) && !string.IsNullOrWhiteSpace(Email))
                {
                    RequestVerificationIsEnabled = true;
                }
                else if (string.IsNullOrWhiteSpace(PhoneNumber) && string.IsNullOrWhiteSpace(Email))
                {
                    IsSMSChargesConfirmed = false;
                    RequestVerificationIsEnabled = false;
                }
                else if (!string.IsNullOrWhiteSpace(Email) &&
                         !string.IsNullOrWhiteSpace(PhoneNumber) &&
                         !IsSMSChargesConfirmed)
                {
                    RequestVerificationIsEnabled = false;
                }
                else if (!string.IsNullOrWhiteSpace(Email) &&
                         !string.IsNullOrWhiteSpace(PhoneNumber) &&
                         IsSMSChargesConfirmed)
                {
                    RequestVerificationIsEnabled = true;
                }
            }
            else
            {
                // Emptying a phone that the loaded contact had clears the SMS disclaimer
                // requirement and its error. The IsEditContact value set in this block is always
                // replaced by the comparison below, which assigns it in every branch.
                if (string.IsNullOrWhiteSpace(PhoneNumber) &&
                    !string.IsNullOrEmpty(OnPhoneChangeValidate))

                {
                    IsEditContact = true;
                    RequireSMSChargeConfirmation = false;
                    ShouldShowSMSChargesConfirmationError = false;
                }
                else
                {
                    IsEditContact = false;
                }

                var phone = PhoneNumber.FormatPhoneNumberFromContactsDisplay();

                // Any difference in phone or email from the baseline enables verification and
                // clears IsEditContact. Example: only the phone changed gives enabled and false;
                // both channels unchanged with a new last name gives disabled and true; nothing
                // changed gives disabled and false.
                if (phone != OnPhoneChangeValidate || !Email.Equals(OnEmailChangeValidate, StringComparison.InvariantCultureIgnoreCase))
                {
                    RequestVerificationIsEnabled = true;
                    IsEditContact = false;
                    // A changed phone that is now empty also drops the disclaimer requirement, so
                    // verify and save are not held back by a confirmation for a number that no
                    // longer exists.
                    if (string.IsNullOrEmpty(phone))
                    {
                        ShouldShowSMSChargesConfirmationError = false;
                        RequireSMSChargeConfirmation = false;
                    }
                }
                else
                {
                    if (LastName != OnLastNameChangeValidate || FirstName != OnFirstNameChangeValidate)
                    {
                        IsEditContact = true;
                    }
                    else
                    {
                        IsEditContact = false;
                    }

                    RequestVerificationIsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Mirrors ValidatePhoneNumberOnChanged for email edits, using the same baseline comparison
        /// in edit mode.
        /// </summary>
        private void ValidateEmailOnChanged()
        {
            if (IsFirstLoadEditContact)
            {
                return;
            }

            if (IsAddContact)
            {
                // Add mode: verification is enabled when only an email is given, when the email is
                // empty but the SMS charges are confirmed, or when both are given and confirmed. A
                // phone without an email therefore disables verification unless the charges were
                // confirmed.
                if ((!string.IsNullOrWhiteSpace(Email) &&
                     string.IsNullOrWhiteSpace(PhoneNumber)) ||
                    (string.IsNullOrWhiteSpace(Email) && IsSMSChargesConfirmed))
                {
                    RequestVerificationIsEnabled = true;
                }
                else if (!string.IsNullOrWhiteSpace(Email) &&
                         !string.IsNullOrWhiteSpace(PhoneNumber) && IsSMSChargesConfirmed)
                {
                    RequestVerificationIsEnabled = true;
                }
                else
                {
                    RequestVerificationIsEnabled = false;
                }
            }
            else
            {
                // As in the phone handler, this IsEditContact assignment is always replaced by the
                // comparison that follows.
                if (string.IsNullOrWhiteSpace(Email) &&
                    !string.IsNullOrEmpty(OnEmailChangeValidate))

                {
                    IsEditContact = true;
                }
                else
                {
                    IsEditContact = false;
                }

                var phone = PhoneNumber.FormatPhoneNumberFromContactsDisplay();

                // The email is compared case-insensitively with the baseline, so changing only
                // letter case counts as unchanged and does not enable verification.
                if (!Email.Equals(OnEmailChangeValidate, StringComparison.InvariantCultureIgnoreCase) || phone != OnPhoneChangeValidate)
                {
                    RequestVerificationIsEnabled = true;
                    IsEditContact = false;
                }
                else
                {
                    if (LastName != OnLastNameChangeValidate || FirstName != OnFirstNameChangeValidate)
                    {
                        IsEditContact = true;
                    }
                    else
                    {
                        IsEditContact = false;
                    }

                    RequestVerificationIsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Whitespace-only names count as missing; a valid name clears the error with null.
        /// </summary>
        private void ValidateFirstName()
        {
            if (string.IsNullOrWhiteSpace(FirstName))
            {
                FirstNameError = StringResources.AddContactRequiredError;
                return;
            }

            FirstNameError = null;
        }

        /// <summary>
        /// Same rule as ValidateFirstName, applied to the last name.
        /// </summary>
        private void ValidateLastName()
        {
            if (string.IsNullOrWhiteSpace(LastName))
            {
                LastNameError = StringResources.AddContactRequiredError;
                return;
            }

            LastNameError = null;
        }

        /// <summary>
        /// Emptiness is judged on the FormatPhoneNumberFromDisplay form of the displayed number.
        /// Both phone and email empty gives the shared required message, and an empty phone with an
        /// email drops the SMS disclaimer. Both of these paths return before the change tracking at
        /// the end. A present phone requires SMS confirmation and is checked with the
        /// ValidatePhoneNumber extension.
        /// </summary>
        private void ValidatePhoneNumber()
        {
            var phoneEmpty = string.IsNullOrWhiteSpace(PhoneNumber.FormatPhoneNumberFromDisplay());
            var emailEmpty = string.IsNullOrWhiteSpace(Email);

            if (phoneEmpty && emailEmpty)
            {
                PhoneNumberError = StringResources.AddContactMobileEmailRequired;
                return;
            }
            else if (phoneEmpty)
            {
                // An email alone is enough, so the phone error clears and all SMS disclaimer flags
                // reset together.
                DisableSMSDisclaimer();
                PhoneNumberError = null;
                return;
            }
            else
            {
                // Set before validity is known, so even an invalid number keeps the confirmation
                // requirement.
                RequireSMSChargeConfirmation = true;

                if (string.IsNullOrWhiteSpace(PhoneNumber.FormatPhoneNumberFromDisplay()) &&
                    string.IsNullOrWhiteSpace(Email))
                {
                    DisableSMSDisclaimer();
                    PhoneNumberError = StringResources.AddContactMobileEmailRequired;
                }
                else if (!string.IsNullOrWhiteSpace(PhoneNumber) &&
                         !PhoneNumber.ValidatePhoneNumber())
                {
                    // Validity is checked on the display-form number with the ValidatePhoneNumber
                    // extension; the invalid message makes HasError true.
                    PhoneNumberError = StringResources.AddContactInvalidPhoneError;
                }
                else
                {
                    RequireSMSChargeConfirmation = !string.IsNullOrWhiteSpace(PhoneNumber);
                    PhoneNumberError = null;
                    // Once a valid phone exists, the shared required message on the email field is
                    // cleared to string.Empty. Other email errors, such as an invalid address, are
                    // kept.
                    EmailError = EmailError == StringResources.AddContactMobileEmailRequired ? string.Empty : EmailError;
                }
            }

            // Edit mode only. When the displayed number differs from the stored one in display
            // form, the contact is marked updated, the earlier SMS confirmation is revoked, and
            // CurrentPhoneNumber takes the new value.
            if (!IsAddContact && PhoneNumber != CurrentPhoneNumber.FormatPhoneNumberForContactsDisplay())
            {
                ContactUpdated = true;
                IsSMSChargesConfirmed = false;
                CurrentPhoneNumber = PhoneNumber;
            }
        }

        /// <summary>
        /// Resets all three SMS disclaimer flags together; it is used when no phone remains.
        /// </summary>
        private void DisableSMSDisclaimer()
        {
            RequireSMSChargeConfirmation = false;
            IsSMSChargesConfirmed = false;
            ShouldShowSMSChargesConfirmationError = false;
        }
        /// <summary>
        /// Mirrors ValidatePhoneNumber for the email field. Both channels empty gives the shared
        /// required message. Otherwise a non-empty email must match the pattern, and a matching or
        /// empty email clears the error.
        /// </summary>
        private void ValidateEmail()
        {
            var phoneEmpty = string.IsNullOrWhiteSpace(PhoneNumber.FormatPhoneNumberFromDisplay());
            var emailEmpty = string.IsNullOrWhiteSpace(Email);
            if (phoneEmpty && emailEmpty)
            {
                EmailError = StringResources.AddContactMobileEmailRequired;
                return;
            }
            else
            {
                var emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

                if (string.IsNullOrWhiteSpace(Email) && string.IsNullOrWhiteSpace(PhoneNumber))
                {
                    EmailError = StringResources.AddContactMobileEmailRequired;
                }
                else if (!string.IsNullOrWhiteSpace(Email) && !emailRegex.IsMatch(Email))
                {
                    EmailError = StringResources.AddContactInvalidEmailError;
                }
                else
                {
                    EmailError = null;
                    // Clears the shared required message on the phone field to string.Empty; an
                    // invalid-phone error stays.
                    PhoneNumberError = PhoneNumberError == StringResources.AddContactMobileEmailRequired ? string.Empty : PhoneNumberError;
                }
            }

            // Compares raw strings case-sensitively with CurrentEmail. ContactUpdated is only ever
            // set to true, here and in ValidatePhoneNumber, and is never reset by this class.
            if (Email != CurrentEmail)
            {
                ContactUpdated = true;
            }
        }

        /// <summary>
        /// Chooses the page mode from the parameter's runtime type: a CheckInContact opens edit
        /// mode and navigation parameters open add mode. Any other value only reaches the base
        /// call.
        /// </summary>
        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is CheckInContact checkInContact)
            {
                // Set first, so the property assignments below, which notify the on-changed
                // commands, find those handlers returning early.
                IsFirstLoadEditContact = true;
                this.riderId = checkInContact.RiderId;
                PageTitleText = StringResources.EditContactTitlePage;
                IsEditContact = false;
                FirstName = checkInContact.FirstName;
                LastName = checkInContact.LastName;
                // A missing phone or email becomes an empty string here, while CurrentEmail and
                // CurrentPhoneNumber below keep null, so the two pairs can differ for an absent
                // channel.
                PhoneNumber = checkInContact.Phone?.Value ?? string.Empty;
                Email = checkInContact.Email?.Value ?? string.Empty;
                ContactId = checkInContact.GuidKey;
                CurrentEmail = checkInContact.Email?.Value;
                CurrentPhoneNumber = checkInContact.Phone?.Value;
                VerificationStatus = checkInContact.VerificationStatus;
                IsEmailVerified = checkInContact.IsEmailVerified;
                IsPhoneVerified = checkInContact.IsPhoneVerified;
                VerificationInfo = StringResources.UpdatedContactInformation;
                // Shows the phone's confirmation send date, else the email's, else the current
                // time, formatted with a two-digit year.
                VerificationRequestedText =
                    StringResources.VerificationRequestedText + " " +
                    (checkInContact.Phone?.ConfirmationSendDate ??
                     checkInContact.Email?.ConfirmationSendDate ??
                     DateTime.Now).ToShortDateFormatWithTwoDigitYear();
                OnFirstNameChangeValidate = checkInContact.FirstName;
                OnLastNameChangeValidate = checkInContact.LastName;
                OnPhoneChangeValidate =
                    checkInContact.Phone?.Value ?? string.Empty;
                OnEmailChangeValidate = checkInContact.Email?.Value ?? string.Empty;

                if (checkInContact.VerificationStatus ==
                    StringResources.CheckInContactNotVerifiedText)
                {
                    VerificationInfo = StringResources.VerificationInformation;
                }

                // An existing contact counts as having confirmed the SMS charges, so opening it
                // does not hold back verify or save on the disclaimer.
                IsSMSChargesConfirmed = true;
                // An unverified status enables verification right away; a verified status disables
                // it and forces add mode off. The checks compare VerificationStatus with resource
                // strings, so it must match them exactly.
                if (checkInContact.VerificationStatus !=
                    StringResources.CheckInContactVerifiedText)
                {
                    IsEditContact = false;
                    RequestVerificationIsEnabled = true;
                }

                if (checkInContact.VerificationStatus ==
                    StringResources.CheckInContactVerifiedText)
                {
                    RequestVerificationIsEnabled = false;
                    IsEditContact = false;
                    IsAddContact = false;
                }

                // Waits synchronously for 500 ms, blocking the calling thread, and then clears the
                // load flag so that later edits reach the on-changed handlers.
                Task.Delay(500).Wait();
                IsFirstLoadEditContact = false;
            }

            if (parameter is INavigationParameters navigationParameters)
            {
                // TryGetValue leaves riderId null when the key is absent. Add mode starts with
                // verification disabled until a handler enables it.
                navigationParameters.TryGetValue("RiderId", out string riderId);
                this.riderId = riderId;
                IsAddContact = true;
                RequestVerificationIsEnabled = false;
                IsFirstLoadEditContact = false;
            }

            // Both branches fall through to the base implementation.
            return base.OnNavigatingTo(parameter);
        }
    }
}
