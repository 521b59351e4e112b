/*
 * Runs a four-field passcode screen through three states: checking the current passcode with the
 * MiniZeus service, taking a new passcode, and confirming the new one. The Field4Text setter is
 * the trigger. Once the fourth field gets text, the four fields are joined, checked as a
 * four-digit number, and routed by State to the check command, to storing the new passcode, or to
 * the confirm command. A GaugeState from the navigation arguments decides whether a correct
 * passcode completes an unlock and marks a sync, or leads on to changing the passcode. Its unlock
 * flag is cleared when the page is navigated away from.
 */
using System;
using System.Threading.Tasks;

using Acr.UserDialogs;

using DalleVik.Portable.Models;

using Splat;

namespace DalleVik.Portable.PageModels
{
    public class EnterPasscodePageModel : PageModelBase
    {
        #region --  Fields  --

        private readonly IMiniZeusService miniZeusService;
        private readonly IUserDialogs dialogService;

        private CommandEx forgotPasscodeCommand;
        private CommandEx cancelCommand;
        private CommandEx checkEnteredPasscodeCommand;
        private CommandEx checkConfirmedPasscodeCommand;

        // Passcode entry fields.
        private string field1Text;
        private string field2Text;
        private string field3Text;
        private string field4Text;

        // Which passcode should we use? The value here is a combination of Field1-4
        private string currentPasscode;
        private string newPasscode;
        private PasscodePageState state;
        private string errorMessage;
        private bool tooManyAttempts;
        /// <summary>
        /// Replaced in OnNavigatedTo by the GaugeState from the arguments. Flags and the passcode
        /// set here land on the caller's object, which the caller keeps a reference to.
        /// </summary>
        private GaugeState gaugeState = new GaugeState();
        #endregion

        public EnterPasscodePageModel(IMiniZeusService miniZeusService, IUserDialogs dialogService)
        {
            this.miniZeusService = miniZeusService;
            this.dialogService = dialogService;
        }

        #region --  Properties  --

        public PasscodePageState State
        {
            get { return state; }
            set
            {
                if (state == value)
                {
                    return;
                }

                state = value;

                // HeadingLabelText is computed from State, so it is notified whenever State
                // changes.
                RaisePropertyChanged(nameof(HeadingLabelText));
                RaisePropertyChanged(nameof(State));
            }
        }

        public string HeadingLabelText
        {
            get
            {
                // The order of checks matters: EnterNew and ConfirmNew take priority over the
                // unlock flag. Only in any other state does IsAttemptingUnlock choose the unlock
                // heading over the current-passcode heading.
                if (State == PasscodePageState.EnterNew)
                {
                    return StringResources.EnterNewPasscode;
                }
                else if (State == PasscodePageState.ConfirmNew)
                {
                    return StringResources.ConfirmPasscode;
                }
                else if (gaugeState.IsAttemptingUnlock)
                {
                    return StringResources.EnterPasscodeToUnlock;
                }
                else
                {
                    return StringResources.EnterCurrentPasscode;
                }
            }
        }

        public string Field1Text
        {
            get { return field1Text; }
            set
            {
                if (string.Equals(field1Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                field1Text = value;

                RaisePropertyChanged(nameof(Field1Text));

                // Typing in any field clears the previous error message.
                ErrorMessage = string.Empty;
            }
        }

        public string Field2Text
        {
            get { return field2Text; }
            set
            {
                if (string.Equals(field2Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                field2Text = value;

                RaisePropertyChanged(nameof(Field2Text));

                ErrorMessage = string.Empty;
            }
        }

        public string Field3Text
        {
            get { return field3Text; }
            set
            {
                if (string.Equals(field3Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                field3Text = value;

                RaisePropertyChanged(nameof(Field3Text));

                ErrorMessage = string.Empty;
            }
        }

        public string Field4Text
        {
            get { return field4Text; }
            set
            {
                if (string.Equals(field4Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                field4Text = value;

                RaisePropertyChanged(nameof(Field4Text));

                // We don't want to accept only one character in the first field as a valid value
                // However, when the device initializes, this field always starts with no value
                if (string.IsNullOrEmpty(field4Text))
                {
                    // Do nothing. The device is just initializing.
                }
                else
                {
                    // Joins the four fields; null fields join as empty. "1", "2", "3" and "4" give
                    // "1234", which is accepted. If only the fourth field holds "7", the result is
                    // "7", and the length check rejects it. If one field holds two characters, the
                    // length becomes five and the attempt is rejected too.
                    string passcodeAttempt = Field1Text + Field2Text + Field3Text + field4Text;
                    // Accept TryParse and Length checks for now
                    bool validPasscodeAttempt = int.TryParse(passcodeAttempt, out _);

                    if (passcodeAttempt.Length != 4 || validPasscodeAttempt == false)
                    {
                        this.Log().Warn("User entered invalid passcode -- EnterCurrentPasscodePageModel.Field4Text");
                        // Clearing comes before setting the error, because the setters of the
                        // first three fields reset ErrorMessage to empty.
                        ClearTextFields();
                        ErrorMessage = StringResources.EnterPasscodeInvalidError;
                    }
                    else
                    {
                        ErrorMessage = string.Empty;
                        if (State == PasscodePageState.EnterCurrent)
                        {
                            // In the current-passcode step, the attempt goes to the service check,
                            // which decides between unlock, change, retry or lockout.
                            this.currentPasscode = passcodeAttempt;
                            CheckEnteredPasscodeCommand.Execute(currentPasscode);
                        }
                        else if (State == PasscodePageState.EnterNew)
                        {
                            // The new passcode is kept only in memory until the confirmation step
                            // compares against it.
                            newPasscode = passcodeAttempt;
                            ClearTextFields();
                            // Fields are cleared before the state switch, so the confirmation step
                            // starts empty.
                            State = PasscodePageState.ConfirmNew;
                        }
                        else
                        {
                            // The only remaining state is ConfirmNew.
                            CheckConfirmedPasscodeCommand.Execute(passcodeAttempt);
                        }
                    }
                }
            }
        }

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

        public bool TooManyAttempts
        {
            get { return tooManyAttempts; }
            set
            {
                if (tooManyAttempts == value)
                {
                    return;
                }

                tooManyAttempts = value;

                RaisePropertyChanged(nameof(TooManyAttempts));
            }
        }

        #endregion

        #region --  Commands  --

        public CommandEx ForgotPasscodeCommand => forgotPasscodeCommand ?? (forgotPasscodeCommand =
            new CommandEx(async () =>
            {
                await dialogService.AlertAsync(StringResources.EnterPasscodeContactDealer, StringResources.EnterPasscodeContactDealerTitle, StringResources.OkButtonText);
                await GoBack(false);
            }));

        public CommandEx CancelCommand => cancelCommand ?? (cancelCommand =
            new CommandEx(async () =>
            {
                gaugeState.IsAttemptingUnlock = false;
                await GoBack(false);
            }));

        /// <summary>
        /// This command is executed when the user enters their passcode
        /// </summary>
        private CommandEx CheckEnteredPasscodeCommand => checkEnteredPasscodeCommand ?? (checkEnteredPasscodeCommand = new CommandEx(async passcode =>
        {
            // A non-string parameter becomes null here and is passed to the service as null.
            var enteredPasscode = passcode as string;
            MiniZeusPasscodeResult response = null;
            try
            {
                // With the Bluetooth adapter off, the passcode is never sent; the user is alerted
                // and the page goes back. The catch below covers both service calls and leaves
                // response null.
                if (miniZeusService.IsBluetoothAdapterOff())
                {
                    await dialogService.AlertAsync(StringResources.YouthPageModelErrorSyncingMessage, StringResources.YouthPageModelErrorSyncingTitle, null);
                    await GoBack(false);
                    return;
                }
                response = await miniZeusService.CheckPasscode(enteredPasscode);
            }
            catch (Exception e)
            {
                this.Log().Warn(e,
                    "Error checking MiniZeus passcode -- EnterCurrentPasscodePage.VerifyPassword");
            }

            // A null response covers both a thrown exception and a service that returned null. The
            // user simply retries.
            if (response == null)
            {
                ClearTextFields();
                ErrorMessage = StringResources.EnterPasscodeVerifyError;
            }
            // when the response is a correct passcode
            else if (response.IsCorrectPasscode)
            {
                // If they entered a passcode when the unlock button was pressed,
                // or when the engine stopped, enable the setting when the passcode is correct
                // and go back to the connection settings page
                if (gaugeState.IsAttemptingUnlock)
                {
                    // The caller's GaugeState receives the sync request and the verified passcode
                    // before the page goes back.
                    gaugeState.DoesNeedSync = true;
                    gaugeState.SetUserEnteredPasscode(enteredPasscode);
                    await GoBack(false);
                }
                else
                {
                    // Otherwise, go to page to enter new password
                    State = PasscodePageState.EnterNew;
                    // Fields are cleared so that the new passcode starts empty under the EnterNew
                    // heading.
                    ClearTextFields();
                }
            }
            else if (response.TooManyAttempts)
            {
                // This is reached only when the passcode is not correct, because IsCorrectPasscode
                // is checked first.
                TooManyAttempts = true;
                App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.TooManyPasscodeAttempts);

                await dialogService.AlertAsync(StringResources.EnterPasscodeTooManyAttempts, StringResources.EnterPasscodeTooManyAttemptsTitle, StringResources.OkButtonText);
                await GoBack(false);
            }
            else
            {
                App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.IncorrectPasscodeOnPush);
                ClearTextFields();
                ErrorMessage = StringResources.EnterPasscodeIncorrectError;
            }
        }));

        private CommandEx CheckConfirmedPasscodeCommand => checkConfirmedPasscodeCommand ?? (checkConfirmedPasscodeCommand = new CommandEx(async passcode =>
        {
            var confirmedPasscode = passcode as string;

            // Ordinal string equality against the passcode stored in the EnterNew step. On a
            // mismatch the state stays ConfirmNew, so only the confirmation is retyped.
            if (confirmedPasscode == newPasscode)
            {
                MiniZeusSyncResult result = null;
                try
                {
                    result = await miniZeusService.SetPasscode(confirmedPasscode);
                }
                catch (Exception e)
                {
                    this.Log().Warn(e, "Error setting youth passcode -- EnterCurrentPasscodePageModel.VerifyConfirmedPasscode");
                }

                // A thrown exception leaves result null and leads to the unable-to-change alert.
                // In both branches the page then goes back, and the GaugeState passcode is updated
                // only on success.
                if (result != null && result.WasSuccess)
                {
                    await dialogService.AlertAsync(StringResources.EnterPasscodeChanged, (string)null, StringResources.OkButtonText);
                    gaugeState.SetUserEnteredPasscode(confirmedPasscode);
                }
                else
                {
                    await dialogService.AlertAsync(StringResources.EnterPasscodeUnableToChange, (string)null, StringResources.OkButtonText);
                }

                await GoBack(false);
            }
            else
            {
                ClearTextFields();
                ErrorMessage = StringResources.EnterPasscodeDidNotMatch;
            }
        }));

        #endregion

        #region --  Overrides  --

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Completes at once; it only gives the async method an await.
            await Task.Delay(0);

            // If the parameter is not these arguments, the default GaugeState and the current
            // State remain.
            if (navEventArgs?.Parameter is EnterPasscodePageModelArguments args)
            {
                if (args.GaugeStateInformation != null)
                {
                    gaugeState = args.GaugeStateInformation;
                }
                else
                {
                    // The arguments are required to carry a GaugeState; without one, navigation
                    // into the page fails with this exception.
                    throw new ArgumentNullException(nameof(navEventArgs), "The GaugeState must be passed to the page model");
                }

                // With no PageState given, the page keeps its current State.
                if (args.PageState.HasValue)
                {
                    State = args.PageState.Value;
                }
            }
        }

        protected override Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            // The unlock flag is cleared whenever the page is navigated away from, so it does not
            // stay set after this visit. CancelCommand also clears it before going back.
            gaugeState.IsAttemptingUnlock = false;

            return base.OnNavigatingFrom(navMode);
        }

        #endregion

        #region --  Private Methods  --

        private void ClearTextFields()
        {
            // Callers set ErrorMessage after calling this method, because these three setters
            // reset it.
            Field1Text = string.Empty;
            Field2Text = string.Empty;
            Field3Text = string.Empty;

            // This is set directly on the field so the ErrorMessage wont be cleared.
            this.field4Text = string.Empty;
            RaisePropertyChanged(nameof(Field4Text));
        }

        #endregion
    }
}
