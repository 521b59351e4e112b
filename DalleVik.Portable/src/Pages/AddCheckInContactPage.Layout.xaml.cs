/*
 * Builds the add and edit check-in contact page in code: a title bar with back and delete icons, a
 * grid of four validated input cells between border lines, an SMS-charges consent row,
 * verification info and bottom buttons. Each control binds by path to the page's binding context,
 * and IsEditContact or its inverse chooses which parts show. The helpers below set up each cell,
 * its triggers and its event commands, and AddBorderLine needs TableView assigned first.
 */
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.I18n;
using DalleVik.Portable.Triggers;

namespace DalleVik.Portable.Pages
{
    public partial class AddCheckInContactPage : PageBase
    {
        /// <summary>
        /// The grid's nine rows alternate: even rows 0 to 8 are 1 high for border lines, and odd
        /// rows 1, 3, 5 and 7 are 44 high for the four input cells.
        /// </summary>
        private void InitializeComponent()
        {
            var stringNotNullOrEmptyConverter = new StringNotNullOrEmptyConverter();
            var reverseBooleanConverter = new ReverseBooleanConverter();
            var errorStringValueConverter = new ErrorStringValueConverter();

            BackgroundColor = ColorPalette.LightBackground;
            Resources.Add("stringNotNullOrEmptyConverter", stringNotNullOrEmptyConverter);
            Resources.Add("reverseBooleanConverter", reverseBooleanConverter);
            Resources.Add("errorStringValueConverter", errorStringValueConverter);
            Resources.Add("enterAction", new CustomTableViewProfileInputCellInvalidTriggerAction());
            Resources.Add("exitAction", new CustomTableViewProfileInputCellValidTriggerAction());

            // Navigation bar title view
            var titleView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };

            var backImage = new Image
            {
                Source = "IconToolbarBack.png",
                HorizontalOptions = LayoutOptions.Start,
                AutomationId = "btnBack"
            };
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackButtonCommand");
            backImage.GestureRecognizers.Add(backTap);
            titleView.Children.Add(backImage);

            var titleLabel = new Label
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = FontHelper.TitleText,
                FontAttributes = FontAttributes.Bold
            };
            titleLabel.SetBinding(Label.TextProperty, "PageTitleText");
            titleView.Children.Add(titleLabel);

            var deleteImage = new Image
            {
                Source = "IconDelete.png",
                AutomationId = "btnDelete",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            deleteImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAddContact", converter: reverseBooleanConverter));
            var deleteTap = new TapGestureRecognizer();
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, "DeleteContactCommand");
            deleteImage.GestureRecognizers.Add(deleteTap);
            titleView.Children.Add(deleteImage);

            NavigationPage.SetTitleView(this, titleView);

            // Form area
            var formLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0
            };

            var infoLabel = new Label
            {
                Text = Translate("AddContactTextInfo"),
                FontSize = FontHelper.Small,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = ColorPalette.Black,
                Padding = new Thickness(18, 10),
                TranslationY = Device.RuntimePlatform == Device.Android ? -1 : 0
            };
            infoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditContact", converter: reverseBooleanConverter));
            formLayout.Children.Add(infoLabel);

            TableView = new Grid
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            for (var i = 0; i < 9; i++)
            {
                TableView.RowDefinitions.Add(new RowDefinition { Height = i % 2 == 0 ? 1 : 44 });
            }

            AddBorderLine(0);

            FirstNameCell = new ProfileInputCell();
            SetUpInputCell(FirstNameCell, "AccountPageFirstNameTitle", "inputFirstName", "FirstName", "FirstNameError", 1, stringNotNullOrEmptyConverter);
            FirstNameCell.SetValue(ProfileInputCell.InputMaxLengthProperty, 50);
            AddInvalidInputTrigger(FirstNameCell, "FirstNameError", errorStringValueConverter);
            AddEventCommand(FirstNameCell, "InputUnFocused", "ValidateFirstNameCommand");
            AddEventCommand(FirstNameCell, "InputSettledTextChanged", "ValidateFirstNameOnChangedCommand");
            TableView.Children.Add(FirstNameCell);

            AddBorderLine(2);

            LastNameCell = new ProfileInputCell();
            SetUpInputCell(LastNameCell, "AccountPageLastNameTitle", "inputLastName", "LastName", "LastNameError", 3, stringNotNullOrEmptyConverter);
            LastNameCell.SetValue(ProfileInputCell.InputMaxLengthProperty, 50);
            AddInvalidInputTrigger(LastNameCell, "LastNameError", errorStringValueConverter);
            AddEventCommand(LastNameCell, "InputUnFocused", "ValidateLastNameCommand");
            AddEventCommand(LastNameCell, "InputSettledTextChanged", "ValidateLastNameOnChangedCommand");
            TableView.Children.Add(LastNameCell);

            AddBorderLine(4);

            PhoneNumberCell = new ProfileInputCell();
            SetUpInputCell(PhoneNumberCell, "AddContactMobileNumber", "inputPhoneNumber", "PhoneNumber", "PhoneNumberError", 5, stringNotNullOrEmptyConverter);
            PhoneNumberCell.Placeholder = Translate("AddContactPlaceholderMobileNumber");
            PhoneNumberCell.SetValue(ProfileInputCell.InputMaxLengthProperty, 17);
            PhoneNumberCell.KeyboardType = Keyboard.Telephone;
            AddInvalidInputTrigger(PhoneNumberCell, "PhoneNumberError", errorStringValueConverter);
            AddUnverifiedTrigger(PhoneNumberCell, "IsPhoneVerified");
            AddEventCommand(PhoneNumberCell, "InputUnFocused", "ValidatePhoneCommand");
            AddEventCommand(PhoneNumberCell, "InputSettledTextChanged", "ValidatePhoneNumberOnChangedCommand");
            TableView.Children.Add(PhoneNumberCell);

            AddBorderLine(6);

            EmailCell = new ProfileInputCell();
            SetUpInputCell(EmailCell, "AccountPageEmailTitle", "inputEmail", "Email", "EmailError", 7, stringNotNullOrEmptyConverter);
            EmailCell.KeyboardType = Keyboard.Email;
            AddInvalidInputTrigger(EmailCell, "EmailError", errorStringValueConverter);
            AddUnverifiedTrigger(EmailCell, "IsEmailVerified");
            AddEventCommand(EmailCell, "InputUnFocused", "ValidateEmailCommand");
            AddEventCommand(EmailCell, "InputSettledTextChanged", "ValidateEmailOnChangedCommand");
            TableView.Children.Add(EmailCell);

            AddBorderLine(8);

            formLayout.Children.Add(TableView);

            // SMS charges confirmation
            var smsChargesLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Margin = new Thickness(14, 0, 18, 0)
            };
            smsChargesLayout.SetBinding(VisualElement.IsVisibleProperty, "RequireSMSChargeConfirmation");

            var smsChargesCheckBox = new CheckBox
            {
                Visual = VisualMarker.Material,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                AutomationId = "SMSCheckBox",
                Color = ColorPalette.PrimaryAppColor
            };
            smsChargesCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSMSChargesConfirmed");
            AddEventCommand(smsChargesCheckBox, "CheckedChanged", "CheckSMSChargesCommand");
            smsChargesLayout.Children.Add(smsChargesCheckBox);

            var termText = new Label
            {
                Margin = new Thickness(-10, 12, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                FontSize = FontHelper.BodyText
            };
            var termFormattedText = new FormattedString();
            termFormattedText.Spans.Add(new Span { Text = Translate("SMSChargesConfirmationText") });

            var termsAndConditionsSpan = new Span
            {
                Text = Translate("SMSChargesConfirmationTermsAndConditions"),
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline
            };
            var termsAndConditionsTap = new TapGestureRecognizer();
            termsAndConditionsTap.SetBinding(TapGestureRecognizer.CommandProperty, "TermsAndConditionCommand");
            termsAndConditionsSpan.GestureRecognizers.Add(termsAndConditionsTap);
            termFormattedText.Spans.Add(termsAndConditionsSpan);

            termFormattedText.Spans.Add(new Span { Text = Translate("SMSChargesConfirmationRensaren") });

            var privacyNoticeSpan = new Span
            {
                Text = Translate("SMSChargesConfirmationPrivacyNotice"),
                TextColor = Color.Blue,
                TextDecorations = TextDecorations.Underline
            };
            var privacyNoticeTap = new TapGestureRecognizer();
            privacyNoticeTap.SetBinding(TapGestureRecognizer.CommandProperty, "PrivacyNoticeCommand");
            privacyNoticeSpan.GestureRecognizers.Add(privacyNoticeTap);
            termFormattedText.Spans.Add(privacyNoticeSpan);

            termFormattedText.Spans.Add(new Span { Text = "." });
            termText.FormattedText = termFormattedText;
            smsChargesLayout.Children.Add(termText);
            formLayout.Children.Add(smsChargesLayout);

            // Verification info
            var verificationInfoLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Margin = new Thickness(20, 20, 20, 10),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            verificationInfoLayout.SetBinding(VisualElement.IsVisibleProperty, "IsEditContact");

            var verifiedTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("VerificationStatus"),
                Value = StringResources.CheckInContactVerifiedText
            };
            verifiedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            verificationInfoLayout.Triggers.Add(verifiedTrigger);

            var contactUpdatedTrigger = new MultiTrigger(typeof(StackLayout));
            contactUpdatedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("ContactUpdated"), Value = "True" });
            contactUpdatedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsEditContact"), Value = "True" });
            contactUpdatedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            verificationInfoLayout.Triggers.Add(contactUpdatedTrigger);

            verificationInfoLayout.Children.Add(new Image
            {
                Source = "IconNotVerified.png",
                VerticalOptions = LayoutOptions.Start
            });

            var verificationInfoLabel = new Label
            {
                TextColor = ColorPalette.Black,
                FontSize = FontHelper.BodyText
            };
            verificationInfoLabel.SetBinding(Label.TextProperty, "VerificationInfo");
            verificationInfoLayout.Children.Add(verificationInfoLabel);
            formLayout.Children.Add(verificationInfoLayout);

            var addContactPhoneButton = new ButtonPrimary
            {
                Margin = new Thickness(15, 15, 15, 30),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false,
                AutomationId = "btnAddContactPhone",
                Text = Translate("AddContactPhoneText")
            };
            formLayout.Children.Add(addContactPhoneButton);

            var formGrid = new Grid();
            formGrid.Children.Add(formLayout);

            var contentLayout = new StackLayout();
            contentLayout.Children.Add(formGrid);

            var messagingTermsLabel = new Label
            {
                Margin = new Thickness(20, 0, 20, 0),
                FontSize = FontHelper.BodyText,
                Text = Translate("AgreeToMessagingTermsText"),
                TextColor = ColorPalette.VehicleNotificationRed
            };
            messagingTermsLabel.SetBinding(VisualElement.IsVisibleProperty, "ShouldShowSMSChargesConfirmationError");
            contentLayout.Children.Add(messagingTermsLabel);

            // Bottom buttons
            var bottomLayout = new StackLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            var requestVerificationButton = new ButtonPrimary
            {
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(15, 10, 15, 3) : new Thickness(15, 0, 15, 53),
                AutomationId = "btnRequestVerification",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Text = Translate("AddContactRequestVerification")
            };
            requestVerificationButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditContact", converter: reverseBooleanConverter));
            requestVerificationButton.SetBinding(Button.CommandProperty, "RequestVerificationCommand");
            requestVerificationButton.SetBinding(VisualElement.IsEnabledProperty, "RequestVerificationIsEnabled");
            bottomLayout.Children.Add(requestVerificationButton);

            var saveLayout = new StackLayout
            {
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(15, 0, 15, 3) : new Thickness(15, 0, 15, 53),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            var verificationRequestedLabel = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                TextColor = ColorPalette.Black,
                FontSize = FontHelper.BodyText
            };
            verificationRequestedLabel.SetBinding(Label.TextProperty, "VerificationRequestedText");
            var requestedVerifiedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("VerificationStatus"),
                Value = StringResources.CheckInContactVerifiedText
            };
            requestedVerifiedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            verificationRequestedLabel.Triggers.Add(requestedVerifiedTrigger);
            saveLayout.Children.Add(verificationRequestedLabel);

            var saveButton = new ButtonPrimary
            {
                AutomationId = "btnSave",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Text = Translate("CheckInContactsSaveTextButton")
            };
            saveButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditContact");
            saveButton.SetBinding(Button.CommandProperty, "SaveCommand");
            saveLayout.Children.Add(saveButton);

            bottomLayout.Children.Add(saveLayout);
            contentLayout.Children.Add(bottomLayout);

            Content = contentLayout;
        }

        private static string Translate(string key)
        {
            // ProvideValue gets a null service provider, so the lookup must work without one.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Adds one separator to the given TableView row.
        /// </summary>
        private void AddBorderLine(int row)
        {
            var borderLine = new BorderLine();
            Grid.SetRow(borderLine, row);
            TableView.Children.Add(borderLine);
        }

        private static void SetUpInputCell(ProfileInputCell cell, string titleKey, string automationId, string inputPath, string errorPath, int row, IValueConverter dirtyConverter)
        {
            cell.Title = Translate(titleKey);
            cell.AutomationId = automationId;
            cell.CellType = ProfileInputCellType.TextInput;
            cell.FontSize = FontHelper.Small;
            cell.SetBinding(ProfileInputCell.InputProperty, inputPath);
            cell.SetBinding(ProfileInputCell.ErrorTextProperty, errorPath);
            // The dirty flag comes from the same error value, passed through the given converter.
            cell.SetBinding(ProfileInputCell.InputIsMarkedDirtyProperty, new Binding(errorPath, converter: dirtyConverter));
            Grid.SetRow(cell, row);
        }

        private static void AddInvalidInputTrigger(ProfileInputCell cell, string errorPath, IValueConverter errorConverter)
        {
            var trigger = new MultiTrigger(typeof(ProfileInputCell));
            trigger.Conditions.Add(new BindingCondition { Binding = new Binding(errorPath, converter: errorConverter), Value = "True" });
            // This condition binds to the cell itself, so the invalid style applies only while the
            // converted error is True and the cell is marked dirty.
            trigger.Conditions.Add(new BindingCondition { Binding = new Binding("InputIsMarkedDirty", source: cell), Value = "True" });
            trigger.EnterActions.Add(new CustomTableViewProfileInputCellInvalidTriggerAction());
            trigger.ExitActions.Add(new CustomTableViewProfileInputCellValidTriggerAction());
            cell.Triggers.Add(trigger);
        }

        private static void AddUnverifiedTrigger(ProfileInputCell cell, string verifiedPath)
        {
            var trigger = new MultiTrigger(typeof(ProfileInputCell));
            // In edit mode, an unverified value shows bold and yellow, and it reverts once either
            // condition stops holding.
            trigger.Conditions.Add(new BindingCondition { Binding = new Binding(verifiedPath), Value = "False" });
            trigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsEditContact"), Value = "True" });
            trigger.Setters.Add(new Setter { Property = ProfileInputCell.FontAttributesProperty, Value = FontAttributes.Bold });
            trigger.Setters.Add(new Setter { Property = ProfileInputCell.InputColorProperty, Value = ColorPalette.VehicleNotificationYellow });
            cell.Triggers.Add(trigger);
        }

        private static void AddEventCommand(VisualElement element, string eventName, string commandPath)
        {
            // Raising the named event runs the command found at commandPath in the binding
            // context.
            var behavior = new EventToCommandBehavior { EventName = eventName };
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, commandPath);
            element.Behaviors.Add(behavior);
        }
    }
}
