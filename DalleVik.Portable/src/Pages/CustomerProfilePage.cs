/*
 * Builds an account profile screen as a scroll view holding a vertical stack of three
 * header-and-table pairs: editable contact fields, login details and the customer's addresses. The
 * stack is built in OnPageAppearing rather than the constructor, and the contentStack and
 * contactInfoTable fields it fills are read later by DoneCommand and by the Addresses change
 * callback. Each contact field saves itself through the page model's SaveFieldCommand when it
 * loses focus. Row taps are routed to page model commands. The address table must stay the last
 * child of the stack, because the change callback swaps out whatever sits in that slot.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models.Customer;
using DalleVik.Portable.PageModels;
using System.Windows.Input;

namespace DalleVik.Portable.Pages
{
    public class CustomerProfilePage : CustomerProfileBasePage
    {
        #region Constants

        /// <summary>
        /// StyleId values given to the fixed rows through AddView; address rows get generated ids
        /// instead.
        /// </summary>
        public static readonly string StyleIdAddAddress = "btnAddAddress";
        public static readonly string StyleIdEmail = "btnEmail";
        public static readonly string StyleIdFirstName = "btnFirstName";
        public static readonly string StyleIdLastName = "btnLastName";
        public static readonly string StyleIdPassword = "btnPassword";
        public static readonly string StyleIdPhone = "btnPhone";
        public static readonly string StyleIdDelete = "btnDelete";

        #endregion

        #region View Controls

        private readonly CustomerProfilePageModel pageModel;

        /// <summary>
        /// Assigned by SetPageContent; null until the page has first appeared.
        /// </summary>
        private StackLayout contentStack;

        /// <summary>
        /// Kept so DoneCommand can walk the contact rows after the page is built.
        /// </summary>
        private CustomTableView contactInfoTable;

        #endregion

        #region Constructors

        public CustomerProfilePage(CustomerProfilePageModel pageModel)
        {
            this.pageModel = pageModel;

            Title = StringResources.AccountPageTitle.SkuCasing();

            // The DoneCommand getter builds a new CommandEx on each read, so this toolbar item
            // holds the one instance created here.
            ToolbarItems.Add(new DoneToolbarItem() { Command = DoneCommand, AutomationId = "btnDone" } );

            this.BackgroundColor = ColorPalette.LightGray;
        }

        #endregion

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so returning to this page tags the screen again.
            App.Localytics.TagScreen("Account Profile Page");
        }

        protected override void OnPageAppearing()
        {
            base.OnPageAppearing();

            // Content is rebuilt on each page appearance, which replaces the stack and the contact
            // table field.
            SetPageContent();

            // Bound only after SetPageContent, because the change callback writes into
            // contentStack and would fail on a null stack. The source is the page's own
            // BindingContext.
            SetBinding(addressProperty, new Binding("Addresses", BindingMode.TwoWay));
        }

        #endregion

        #region Properties

        public CommandEx DoneCommand
        {
            get
            {
                // Marks every ProfileInputCell row of the contact table as touched, skipping rows
                // of other types, then runs the page model's DoneCommand with a null parameter.
                return new CommandEx(() =>
                {
                    foreach (var row in contactInfoTable.Children)
                    {
                        var cell = row as ProfileInputCell;

                        if (cell != null)
                        {
                            cell.InputTouched = true;
                        }
                    }

                    pageModel.DoneCommand.Execute(null);
                });
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Its default value is one List instance created once for the property. When the value
        /// changes, the callback rebuilds the address table from pageModel.Addresses, not from
        /// newValue.
        /// </summary>
        static readonly BindableProperty addressProperty = BindableProperty.Create(
            propertyName: "Addresses",
            returnType: typeof(IList<CustomerAddress>),
            declaringType: typeof(CustomerProfilePage),
            defaultValue: new List<CustomerAddress>(),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var page = (CustomerProfilePage)bindable;
                // The address table is the sixth child of the stack, so Count - 1 is index 5 while
                // the stack keeps its six children.
                page.contentStack.Children[page.contentStack.Children.Count - 1] = page.CreateAddressTableView();
            });

        void SetPageContent()
        {
            var contactInfoLabel = new HeaderLabel(true, FontHelper.Small) { Text = StringResources.AccountPageContactInfoTitle };
            // Stored in the field, unlike the other two tables, so DoneCommand can reach its rows.
            contactInfoTable = CreateContactInfoTableView();

            var loginInfoLabel = new HeaderLabel(true, FontHelper.Small) { Text = StringResources.AccountPageLoginTitle };
            var loginTable = CreateLoginTableView();

            var addressLabel = new HeaderLabel(true, FontHelper.Small) { Text = StringResources.AccountPageAddressTitle };
            var addressTable = CreateAddressTableView();

            contentStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 30),
                Children =
                {
                    contactInfoLabel,
                    contactInfoTable,
                    loginInfoLabel,
                    loginTable,
                    addressLabel,
                    addressTable
                }
            };

            Content = new ScrollView
            {
                BackgroundColor = ColorPalette.LightGray,
                Content = contentStack
            };
        }

        CustomTableView CreateContactInfoTableView()
        {
            var table = new CustomTableView()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BindingContext = this.pageModel,
            };

            var firstNameCell = new ProfileInputCell()
            {
                Title = StringResources.AccountPageFirstNameTitle,
                Placeholder = StringResources.AccountPageFirstNamePlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "FirstName"
            };

            // First and last name accept up to 50 characters; the phone cell below allows 13.
            firstNameCell.SetInputMaxLength(maxLength: 50);
            // The string is the name of the field to save, matching the property this cell binds
            // to.
            firstNameCell.AttachEventToInputUnfocused((sender, focusArgs ) => { pageModel.SaveFieldCommand.Execute("FirstName"); });
            // The binding path is the same name that is passed to SaveFieldCommand, so the edited
            // value and the saved field stay in step.
            firstNameCell.SetBinding(ProfileInputCell.InputProperty, $"FirstName");

            var lastNameCell = new ProfileInputCell()
            {
                Title = StringResources.AccountPageLastNameTitle,
                Placeholder = StringResources.AccountPageLastNamePlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "LastName"
            };

            lastNameCell.SetInputMaxLength( maxLength: 50);
            lastNameCell.AttachEventToInputUnfocused((sender, focusArgs) => { pageModel.SaveFieldCommand.Execute("LastName"); });
            lastNameCell.SetBinding(ProfileInputCell.InputProperty, $"LastName");

            var phoneCell = new ProfileInputCell()
            {
                Title = StringResources.AccountPagePhoneTitle,
                Placeholder = StringResources.AccountPagePhonePlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                KeyboardType = Keyboard.Numeric,
                BindingContext = this.pageModel,
                AutomationSuffix = "PhoneNumber"
            };

            // Numeric keyboard plus a 13-character cap for the phone field.
            phoneCell.SetInputMaxLength(maxLength: 13);
            phoneCell.AttachEventToInputUnfocused((sender, focusArgs) => { pageModel.SaveFieldCommand.Execute("PhoneNumber"); });
            phoneCell.SetBinding(ProfileInputCell.InputProperty, $"PhoneNumber");

            // Rows appear in the order they are added: first name, last name, then phone.
            table.AddView(firstNameCell, styleId: StyleIdFirstName, separator: CustomTableViewSeparatorType.FullScreen);
            table.AddView(lastNameCell, styleId: StyleIdLastName, separator: CustomTableViewSeparatorType.FullScreen);
            table.AddView(phoneCell, styleId: StyleIdPhone, separator: CustomTableViewSeparatorType.FullScreen);

            // Gives each cell the name of the error property that goes with its field.
            AttachInputCellTriggers(firstNameCell, "FirstNameError");
            AttachInputCellTriggers(lastNameCell, "LastNameError");
            AttachInputCellTriggers(phoneCell, "PhoneNumberError");

            return table;
        }

        CustomTableView CreateLoginTableView()
        {
            var table = new CustomTableView()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BindingContext = this.pageModel,
            };

            var emailCell = new ProfileInputCell()
            {
                Title = StringResources.AccountPageEmailTitle,
                Placeholder = StringResources.AccountPageEmailPlaceholder,
                CellType = ProfileInputCellType.ReadOnly,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "Email"
            };
            // Email is shown read-only. It binds to ReadOnlyTextProperty instead of InputProperty
            // and has no unfocus save.
            emailCell.SetBinding(ProfileInputCell.ReadOnlyTextProperty, $"Email");

            var changePasswordCell = new ProfileInputCell()
            {
                Title = StringResources.AccountPagePasswordTitle,
                CellType = ProfileInputCellType.ReadOnlyWithChevron,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "ChangePassword"
            };
            changePasswordCell.SetBinding(ProfileInputCell.ReadOnlyTextProperty, $"ChangePasswordText");

            // Has no BindingContext or binding, so it shows only a fixed title; tapping it runs
            // DeleteAccountCommand.
            var deleteAccountCell = new ProfileInputCell()
            {
                Title = StringResources.ManageAccountButtonText,
                CellType = ProfileInputCellType.ReadOnlyWithChevron,
                FontSize = FontHelper.Small
            };

            table.AddView(emailCell, styleId: StyleIdEmail, separator: CustomTableViewSeparatorType.FullScreen);
            table.AddView(changePasswordCell, styleId: StyleIdPassword, command: pageModel.ChangePasswordCommand, separator: CustomTableViewSeparatorType.FullScreen);
            // Last row of the login table, so it uses the DefaultMargin separator rather than
            // FullScreen.
            table.AddView(deleteAccountCell, styleId: StyleIdDelete, command: pageModel.DeleteAccountCommand, separator: CustomTableViewSeparatorType.DefaultMargin);

            return table;
        }

        CustomTableView CreateAddressTableView()
        {
            // The table has no BindingContext of its own; each address row binds to its own
            // address object.
            CustomTableView table = new CustomTableView()
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };

            // One row per address. An empty list leaves only the add-address row.
            foreach (var address in this.pageModel.Addresses)
            {
                // Uses a constructor overload with a title grid length and 40. The row's title and
                // text come from bindings rather than fixed values.
                var tableCell = new ProfileInputCell(ProfileInputCell.ConstGridLengthTitle, 40)
                {
                    CellType = ProfileInputCellType.ReadOnlyWithChevron,
                    FontSize = FontHelper.Small,
                    BindingContext = address,
                    AutomationSuffix = "Address"
                };

                tableCell.SetBinding(ProfileInputCell.TitleProperty, $"AddressPreferredTitle");
                tableCell.SetBinding(ProfileInputCell.ReadOnlyTextProperty, $"AddressFormattedForCell");

                // The styleId includes the address id, so AddressId 7 gives "btnAddress7". The
                // address is also passed to EditAddressCommand, so a tap edits that address.
                table.AddView(tableCell, $"btnAddress{address.AddressId}", false, -1, pageModel.EditAddressCommand, address, CustomTableViewSeparatorType.FullScreen);
            }

            var addAddressCell = new ProfileInputCell()
            {
                Title = StringResources.AccountPageAddAddressTitle,
                CellType = ProfileInputCellType.ReadOnlyWithChevron,
                FontSize = FontHelper.Small,
                AutomationSuffix = "AddNewAddress"
            };

            // Added after the loop, so the add-address row is always the last row of the table.
            table.AddView(addAddressCell, styleId: StyleIdAddAddress, separator: CustomTableViewSeparatorType.FullScreen, command: pageModel.AddAddressCommand);

            return table;
        }

        #endregion
    }
}
