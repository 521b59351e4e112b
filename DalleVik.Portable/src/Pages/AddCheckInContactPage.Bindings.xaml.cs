/*
 * Builds the add/edit check-in contact page in code: it creates the header, SMS-charge,
 * verification, delete and save controls, binds each by property name to
 * AddCheckInContactPageModel members, and stacks them as auto-height rows of TableView. The
 * model's mode flags decide which groups show: NewContactGroup only when IsEditContact is false,
 * while PreviouslyAddedGroup, VerificationCell and DeleteRow only when it is true. The four
 * profile input cells get text and error bindings plus a two-condition trigger from
 * AttachInputCellTriggers, so a field looks invalid only once it has an error and has been
 * touched.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Triggers;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCheckInContactPage : PageBase
    {
        /// <summary>
        /// These controls are created here instead of in markup; none is shown until the
        /// constructor binds it and adds it to a container, the title view or a TableView row.
        /// </summary>
        private readonly Button BackButtonView = new Button();
        private readonly Label HeaderView = new Label();
        private readonly StackLayout DeleteRow = new StackLayout();
        private readonly Button DeleteView = new Button();
        private readonly StackLayout NewContactGroup = new StackLayout();
        private readonly CheckBox SMSChargesConfirmationCell = new CheckBox();
        private readonly Button CheckSMSChargesButton = new Button();
        private readonly Button TermsConditionLabel = new Button();
        private readonly Button PrivacyNoticeLabel = new Button();
        private readonly StackLayout PreviouslyAddedGroup = new StackLayout();
        private readonly Label VerificationInfoLabel = new Label();
        private readonly StackLayout VerificationCell = new StackLayout();
        private readonly Button RequestVerificationButton = new Button();
        private readonly Label VerificationRequestedLabel = new Label();
        private readonly Button SaveButton = new Button();

        public AddCheckInContactPage()
        {
            // This must run first, because FirstNameCell, LastNameCell, PhoneNumberCell, EmailCell
            // and TableView are used below and are not created in this constructor.
            InitializeComponent();

            BackButtonView.SetBinding(Button.CommandProperty,
                nameof(AddCheckInContactPageModel.BackButtonCommand));

            HeaderView.SetBinding(Label.TextProperty,
                nameof(AddCheckInContactPageModel.PageTitleText));

            // The back button is hidden in add mode: IsAddContact true gives IsVisible false
            // through the inverted converter.
            BackButtonView.SetBinding(VisualElement.IsVisibleProperty,
                           nameof(AddCheckInContactPageModel.IsAddContact),
                           converter: new InvertedBoolConverter());

            DeleteView.SetBinding(Button.CommandProperty,
                nameof(AddCheckInContactPageModel.DeleteContactCommand));

            // Delete is offered only when editing an existing contact.
            DeleteRow.SetBinding(VisualElement.IsVisibleProperty,
                           nameof(AddCheckInContactPageModel.IsEditContact));

            FirstNameCell.SetBinding(ProfileInputCell.InputTextProperty,
                nameof(AddCheckInContactPageModel.FirstName));

            // Each input cell pairs its value property with the matching error property, which is
            // passed to the helper as a binding path.
            AttachInputCellTriggers(FirstNameCell,
                           nameof(AddCheckInContactPageModel.FirstNameError));

            LastNameCell.SetBinding(ProfileInputCell.InputTextProperty,
                           nameof(AddCheckInContactPageModel.LastName));

            AttachInputCellTriggers(LastNameCell,
                           nameof(AddCheckInContactPageModel.LastNameError));

            PhoneNumberCell.SetBinding(ProfileInputCell.InputTextProperty,
                           nameof(AddCheckInContactPageModel.PhoneNumber));

            AttachInputCellTriggers(PhoneNumberCell,
                           nameof(AddCheckInContactPageModel.PhoneNumberError));

            EmailCell.SetBinding(ProfileInputCell.InputTextProperty,
                           nameof(AddCheckInContactPageModel.Email));

            AttachInputCellTriggers(EmailCell,
                           nameof(AddCheckInContactPageModel.EmailError));

            // The checkbox needs both RequireSMSChargeConfirmation and a visible parent; it sits
            // inside NewContactGroup, which is hidden in edit mode.
            SMSChargesConfirmationCell.SetBinding(VisualElement.IsVisibleProperty,
                           nameof(AddCheckInContactPageModel.RequireSMSChargeConfirmation));

            SMSChargesConfirmationCell.SetBinding(CheckBox.IsCheckedProperty,
                           nameof(AddCheckInContactPageModel.IsSMSChargesConfirmed));

            CheckSMSChargesButton.SetBinding(Button.CommandProperty,
                           nameof(AddCheckInContactPageModel.CheckSMSChargesCommand));

            TermsConditionLabel.SetBinding(Button.CommandProperty,
                           nameof(AddCheckInContactPageModel.TermsAndConditionCommand));

            PrivacyNoticeLabel.SetBinding(Button.CommandProperty,
                           nameof(AddCheckInContactPageModel.PrivacyNoticeCommand));

            // This group is shown only for a new contact, the inverse of PreviouslyAddedGroup,
            // VerificationCell and DeleteRow, which follow IsEditContact directly.
            NewContactGroup.SetBinding(VisualElement.IsVisibleProperty,
                nameof(AddCheckInContactPageModel.IsEditContact),
                converter: new InvertedBoolConverter());

            VerificationInfoLabel.SetBinding(Label.TextProperty,
                           nameof(AddCheckInContactPageModel.VerificationInfo));

            // The checkbox turns red while ShouldShowSMSChargesConfirmationError is true; when
            // that turns false, the trigger undoes the setter and the checkbox returns to its
            // previous color.
            var smsChargesErrorTrigger = new DataTrigger(typeof(CheckBox))
            {
                Binding = new Binding(nameof(AddCheckInContactPageModel.ShouldShowSMSChargesConfirmationError)),
                Value = true
            };
            smsChargesErrorTrigger.Setters.Add(new Setter { Property = CheckBox.ColorProperty, Value = Color.Red });
            SMSChargesConfirmationCell.Triggers.Add(smsChargesErrorTrigger);

            PreviouslyAddedGroup.SetBinding(VisualElement.IsVisibleProperty,
                nameof(AddCheckInContactPageModel.IsEditContact));

            RequestVerificationButton.SetBinding(Button.CommandProperty,
                           nameof(AddCheckInContactPageModel.RequestVerificationCommand));

            RequestVerificationButton.SetBinding(VisualElement.IsEnabledProperty,
                           nameof(AddCheckInContactPageModel.RequestVerificationIsEnabled));

            VerificationRequestedLabel.SetBinding(Label.TextProperty,
                           nameof(AddCheckInContactPageModel.VerificationRequestedText));

            VerificationCell.SetBinding(VisualElement.IsVisibleProperty,
                nameof(AddCheckInContactPageModel.IsEditContact));

            SaveButton.SetBinding(Button.CommandProperty,
                           nameof(AddCheckInContactPageModel.SaveCommand));

            // The back button and title sit side by side in the navigation bar rather than in the
            // page body.
            NavigationPage.SetTitleView(this, new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { BackButtonView, HeaderView }
            });

            DeleteRow.Children.Add(DeleteView);

            NewContactGroup.Children.Add(SMSChargesConfirmationCell);
            NewContactGroup.Children.Add(CheckSMSChargesButton);
            NewContactGroup.Children.Add(TermsConditionLabel);
            NewContactGroup.Children.Add(PrivacyNoticeLabel);

            PreviouslyAddedGroup.Children.Add(VerificationInfoLabel);

            VerificationCell.Children.Add(RequestVerificationButton);
            VerificationCell.Children.Add(VerificationRequestedLabel);

            // Call order fixes vertical order: each call appends a row below the existing ones, so
            // SaveButton ends up last.
            AddRow(NewContactGroup);
            AddRow(PreviouslyAddedGroup);
            AddRow(VerificationCell);
            AddRow(DeleteRow);
            AddRow(SaveButton);
        }

        /// <summary>
        /// Appends an auto-height row and places the view in column 0 of it; the row index is the
        /// definition count minus one, so if TableView already holds three rows, the view lands in
        /// row 3.
        /// </summary>
        private void AddRow(View view)
        {
            TableView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TableView.Children.Add(view, 0, TableView.RowDefinitions.Count - 1);
        }

        /// <summary>
        /// Binds the cell's ErrorText to the given model path and adds a MultiTrigger that fires
        /// only when the converted error value is true and the cell's own InputTouched is true.
        /// </summary>
        private void AttachInputCellTriggers(ProfileInputCell inputCell, string errorBindingPath)
        {
            inputCell.SetBinding(ProfileInputCell.ErrorTextProperty,
                                errorBindingPath);

            var invalidTableCellTrigger = new MultiTrigger(typeof(ProfileInputCell));
            invalidTableCellTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(errorBindingPath,
                                      converter: new ErrorStringValueConverter()),
                Value = true
            });

            // The source is the cell itself, not its binding context, so InputTouched is read from
            // the control rather than from the page model.
            invalidTableCellTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding(nameof(ProfileInputCell.InputTouched),
                                      source: inputCell),
                Value = true
            });

            // The invalid action runs once both conditions hold; the valid action runs when either
            // condition stops holding.
            invalidTableCellTrigger.EnterActions.Add(new CustomTableViewProfileInputCellInvalidTriggerAction());
            invalidTableCellTrigger.ExitActions.Add(new CustomTableViewProfileInputCellValidTriggerAction());

            inputCell.Triggers.Add(invalidTableCellTrigger);
        }
    }
}
