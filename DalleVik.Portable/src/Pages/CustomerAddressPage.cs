/*
 * Builds an address editing form whose cells bind by name to CustomerAddressPageModel, with
 * billing and shipping switches and a save button under a scroll view. CreateAddressTableView
 * builds the address table, and the table is rebuilt whenever the bound CountryCode changes,
 * because the region row's picker or free-text form is decided at build time. Tapping the country
 * or region row runs the model's show command and marks that cell touched. Save marks every
 * address cell touched before running the model's SaveCommand, so the validation triggers from the
 * base class can show errors. Cancel goes through the model's CancelCommand.
 */
using System.Windows.Input;
using Xamarin.Forms;

using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Pages
{
    public class CustomerAddressPage : CustomerProfileBasePage, INavigationPageConfig
    {
        private readonly CustomerAddressPageModel pageModel;

        /// <summary>
        /// Row identifiers passed to CustomTableView.AddView, one for each row across the address
        /// and preference tables.
        /// </summary>
        public static readonly string StyleIdCountry = "btnCountry";
        public static readonly string StyleIdFirstName = "btnFirstName";
        public static readonly string StyleIdLastName = "btnLastName";
        public static readonly string StyleIdEmail = "btnEmail";
        public static readonly string StyleIdAddress1 = "btnAddress1";
        public static readonly string StyleIdAddress2 = "btnAddress2";
        public static readonly string StyleIdCity = "btnCity";
        public static readonly string StyleIdRegion = "btnRegion";
        public static readonly string StyleIdPostalCode = "btnPostalCode";
        public static readonly string StyleIdPhone = "btnPhoneNumber";
        public static readonly string StyleIdBilling = "btnBilling";
        public static readonly string StyleIdShipping = "btnShipping";

        /// <summary>
        /// Holds the address table at index 0; the CountryCode change handler replaces that child,
        /// so the address table must stay first in this stack.
        /// </summary>
        private StackLayout contentStack;
        private CustomTableView addressTable;
        /// <summary>
        /// Reassigned on each table rebuild, so these always refer to the cells currently shown.
        /// </summary>
        private ProfileInputCell cellCountry;
        private ProfileInputCell cellRegion;

        public CustomerAddressPage(CustomerAddressPageModel pageModel)
        {
            this.pageModel = pageModel;

            Title = StringResources.AddressPageTitle.SkuCasing();

            if (Device.RuntimePlatform == "iOS")
            {
                var cancelToolbarItem = new CancelToolbarItem();
                // Takes the command straight from the model, the same one BackButtonCommand
                // returns.
                cancelToolbarItem.Command = this.pageModel.CancelCommand;
                this.ToolbarItems.Add(cancelToolbarItem);
            }

            BackgroundColor = ColorPalette.LightGray;

            // Must run before the CountryCode binding below, because its change handler writes
            // into contentStack, which only exists after this call.
            SetPageContent();

            // Pushes the model's CountryCode into the private property whose change handler
            // rebuilds the table. Xamarin.Forms skips propertyChanged when the new value equals
            // the old one, so a code equal to the current value (initially empty) causes no
            // rebuild.
            this.SetBinding(countryCodeProperty, new Binding("CountryCode"));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first, so the screen is tagged each time the
            // page becomes visible.
            App.Localytics.TagScreen("Address Page");
        }

        public BackButtonStyle BackButtonStyle
        {
            get { return BackButtonStyle.Cancel; }
        }

        public CommandEx BackButtonCommand
        {
            get { return this.pageModel.CancelCommand; }
        }

        /// <summary>
        /// Private bindable property that exists only to observe CountryCode on the model and react
        /// to its changes.
        /// </summary>
        private static readonly BindableProperty countryCodeProperty =
            BindableProperty.Create(
            propertyName: "CountryCode",
            returnType: typeof(string),
            declaringType: typeof(CustomerAddressPage),
            defaultValue: string.Empty,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // Re-create table to force the data template to refresh
                var page = (CustomerAddressPage)bindable;
                // The new table reflects the model's current CountryHasStateProvince, and building
                // it also repoints cellCountry and cellRegion at the new cells. Replacing
                // Children[0] in place keeps it above the preference header, and the old cells are
                // dropped along with their triggers.
                page.addressTable = page.CreateAddressTableView();
                page.contentStack.Children[0] = page.addressTable;
            });

        /// <summary>
        /// A new CommandEx is created on each get. It reads cellCountry only when executed, so it
        /// marks whichever cell is current at that moment.
        /// </summary>
        private CommandEx ShowCountriesCommand
        {
            get
            {
                return new CommandEx(() =>
                {
                    this.pageModel.ShowCountriesCommand.Execute(null);
                    // Setting InputTouched satisfies the second condition of the cell's validation
                    // trigger, so a missing country can show its error once the picker has been
                    // opened.
                    this.cellCountry.InputTouched = true;
                });
            }
        }

        /// <summary>
        /// Same pattern as ShowCountriesCommand. It is only attached to the region row when the
        /// country has states/provinces.
        /// </summary>
        private CommandEx ShowRegionsCommand
        {
            get
            {
                return new CommandEx(() =>
                {
                    this.pageModel.ShowRegionsCommand.Execute(null);
                    this.cellRegion.InputTouched = true;
                });
            }
        }

        private CommandEx SaveCommand
        {
            get
            {
                return new CommandEx(() =>
                {
                    // Every ProfileInputCell in the address table is marked touched, so fields the
                    // user never edited also meet the trigger's InputTouched condition and show
                    // their errors. Other views are skipped by the as-cast, and the preference
                    // switches are not included.
                    foreach (var view in this.addressTable.Children)
                    {
                        var cell = view as ProfileInputCell;
                        if (cell != null)
                        {
                            cell.InputTouched = true;
                        }
                    }
                    // Runs after the loop, so when the model's save executes, each address cell's
                    // error styling already depends only on its bound error text.
                    this.pageModel.SaveCommand.Execute(null);
                });
            }
        }
        
        void SetPageContent()
        {
            // Kept in a field because the CountryCode handler and SaveCommand both work on the
            // current address table.
            addressTable = CreateAddressTableView();

            HeaderLabel preferenceHeaderLabel = new HeaderLabel(true, FontHelper.Small)
            {
                Text = StringResources.AddressPagePreferencesTitle
            };

            var preferenceTableView = CreatePreferenceTableView();

            ButtonPrimary saveButton = new ButtonPrimary
            {                
                Text = StringResources.AddressPageSaveText,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 8, 8, 15),
                Command = SaveCommand,
                AutomationId = "btnSave"
            };

            this.contentStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0,
                Children =
                {
                    addressTable,
                    preferenceHeaderLabel,
                    preferenceTableView
                }
            };

            // Only the form scrolls; the border line and save button sit outside the scroll view
            // in stackMain, so they stay below it.
            ScrollView contentScrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ColorPalette.LightGray,
                Content = this.contentStack
            };

            var stackMain = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 0,
                BackgroundColor = ColorPalette.White,
                Children =
                {
                    contentScrollView,
                    new BorderLine(true),
                    saveButton
                }
            };

            Content = stackMain;
        }

        CustomTableView CreateAddressTableView()
        {

            // The table and every cell get pageModel as BindingContext explicitly, so the bindings
            // below resolve against the model whatever context the page itself has.
            var contactTableView = new CustomTableView
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BindingContext = this.pageModel
            };

            #region Country & Region

            this.cellCountry = new ProfileInputCell
            {
                Title = StringResources.AddressPageCountryTitle,
                CellType = ProfileInputCellType.ReadOnlyWithChevron,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel
            };

            // Country is shown read-only from CountryName and changes only through the picker
            // command attached when the row is added.
            this.cellCountry.SetBinding(ProfileInputCell.ReadOnlyTextProperty, new Binding("CountryName"));

            #endregion

            #region First Name
            var cellFirstName = new ProfileInputCell
            {
                Title = StringResources.AddressPageFirstNameTitle,
                Placeholder = StringResources.AddressPageFirstNamePlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "FirstName"
            };

            // Caps input at 50 characters; every text field in this table gets the same cap except
            // email.
            cellFirstName.SetInputMaxLength(50);

            cellFirstName.SetBinding(ProfileInputCell.InputProperty, new Binding("FirstName"));

            #endregion

            #region Last Name
            var cellLastName = new ProfileInputCell
            {
                Title = StringResources.AddressPageLastNameTitle,
                Placeholder = StringResources.AddressPageLastNamePlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "LastName"
            };

            cellLastName.SetInputMaxLength(50);

            cellLastName.SetBinding(ProfileInputCell.InputProperty, new Binding("LastName"));
            #endregion

            #region Email
            var cellEmail = new ProfileInputCell
            {
                Title = StringResources.AddressPageEmailTitle,
                Placeholder = StringResources.AddressPageEmailPlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "Email"
            };

            cellEmail.SetBinding(ProfileInputCell.InputProperty, new Binding("Email"));
            #endregion

            #region Address 1
            var cellAddress1 = new ProfileInputCell
            {
                Title = StringResources.AddressPageAddress1Title,
                Placeholder = StringResources.AddressPageAddress1Placeholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "Address1"
            };

            cellAddress1.SetInputMaxLength(50);

            cellAddress1.SetBinding(ProfileInputCell.InputProperty, new Binding("AddressLine1"));
            #endregion

            #region Address 2
            var cellAddress2 = new ProfileInputCell
            {
                Title = StringResources.AddressPageAddress2Title,
                Placeholder = StringResources.AddressPageAddress2Placeholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "Address2"
            };

            cellAddress2.SetInputMaxLength(50);

            cellAddress2.SetBinding(ProfileInputCell.InputProperty, new Binding("AddressLine2"));
            #endregion

            #region City
            var cellCity = new ProfileInputCell
            {
                Title = StringResources.AddressPageCityTitle,
                Placeholder = StringResources.AddressPageCityPlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "City"
            };

            cellCity.SetInputMaxLength(50);

            cellCity.SetBinding(ProfileInputCell.InputProperty, new Binding("City"));
            #endregion

            #region State/Province

            this.cellRegion = new ProfileInputCell
            {
                Placeholder = StringResources.AddressPageStateProvincePlaceholder,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "StateProvince"
            };
            // Cell type and title follow the model through bindings and RegionCellTypeConverter.
            // The choice below between read-only text and an input field is made once from the
            // current value, which is why a country change rebuilds the whole table.
            this.cellRegion.SetBinding(ProfileInputCell.CellTypeProperty, new Binding("CountryHasStateProvince", BindingMode.Default, new RegionCellTypeConverter()));
            this.cellRegion.SetBinding(ProfileInputCell.TitleProperty, new Binding("StateProvinceTitle"));
            // For example, when CountryHasStateProvince is true, Region shows as read-only text
            // and the row gets ShowRegionsCommand. When it is false, Region is typed in, up to 50
            // characters, and the row gets no command.
            if (this.pageModel.CountryHasStateProvince)
            {
                this.cellRegion.SetBinding(ProfileInputCell.ReadOnlyTextProperty, new Binding("Region"));
            }
            else
            {
                this.cellRegion.SetInputMaxLength(50);
                this.cellRegion.SetBinding(ProfileInputCell.InputProperty, new Binding("Region"));
            }
            #endregion

            #region Postal Code
            var cellPostalCode = new ProfileInputCell
            {
                Title = StringResources.AddressPagePostalCodeTitle,
                Placeholder = StringResources.AddressPagePostalCodePlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "PostalCode"
            };

            cellPostalCode.SetInputMaxLength(50);

            cellPostalCode.SetBinding(ProfileInputCell.InputProperty, new Binding("PostalCode"));
            #endregion

            #region Phone Number

            // Uses a numeric keyboard; the 50-character cap still applies.
            var cellPhoneNumber = new ProfileInputCell
            {
                Title = StringResources.AddressPagePhoneNumberTitle,
                Placeholder = StringResources.AddressPagePhoneNumberPlaceholder,
                CellType = ProfileInputCellType.TextInput,
                FontSize = FontHelper.Small,
                KeyboardType = Keyboard.Numeric,
                BindingContext = this.pageModel,
                AutomationSuffix = "PhoneNumber"
            };

            cellPhoneNumber.SetInputMaxLength(50);

            cellPhoneNumber.SetBinding(ProfileInputCell.InputProperty, new Binding("PhoneNumber"));

            #endregion

            // The command argument is null for every row except country and, when the country has
            // states/provinces, region, so only those rows carry a command.
            contactTableView.AddView(this.cellCountry, StyleIdCountry, true, 44, ShowCountriesCommand, null, CustomTableViewSeparatorType.FullScreen);
            contactTableView.AddView(cellFirstName, StyleIdFirstName, true, 44, null, null, CustomTableViewSeparatorType.FullScreen);
            contactTableView.AddView(cellLastName, StyleIdLastName, true, 44, null, null, CustomTableViewSeparatorType.FullScreen);
            contactTableView.AddView(cellEmail, StyleIdEmail, true, 44, null, null, CustomTableViewSeparatorType.FullScreen);
            contactTableView.AddView(cellAddress1, StyleIdAddress1, true, 44, null, null, CustomTableViewSeparatorType.FullScreen);
            contactTableView.AddView(cellAddress2, StyleIdAddress2, true, 44, null, null, CustomTableViewSeparatorType.FullScreen);
            contactTableView.AddView(cellCity, StyleIdCity, true, 44, null, null, CustomTableViewSeparatorType.FullScreen);
            contactTableView.AddView(this.cellRegion, StyleIdRegion, true, 44, this.pageModel.CountryHasStateProvince ? ShowRegionsCommand : null, null, CustomTableViewSeparatorType.FullScreen);
            contactTableView.AddView(cellPostalCode, StyleIdPostalCode, true, 44, null, null, CustomTableViewSeparatorType.FullScreen);
            contactTableView.AddView(cellPhoneNumber, StyleIdPhone, true, 44, null, null, CustomTableViewSeparatorType.FullScreen);

            ////////////////////////////////////////////////////////////////
            // Validation related triggers

            AttachInputCellTriggers(this.cellCountry, "CountryCodeError");
            AttachInputCellTriggers(cellFirstName, "FirstNameError");
            AttachInputCellTriggers(cellLastName, "LastNameError");
            AttachInputCellTriggers(cellEmail, "EmailError");
            AttachInputCellTriggers(cellAddress1, "AddressLine1Error");
            AttachInputCellTriggers(cellCity, "CityError");
            AttachInputCellTriggers(cellRegion, "RegionError");
            AttachInputCellTriggers(cellPostalCode, "PostalCodeError");
            AttachInputCellTriggers(cellPhoneNumber, "PhoneNumberError");

            return contactTableView;
        }

        CustomTableView CreatePreferenceTableView()
        {
            // These switch rows are built once in SetPageContent. They are not recreated when the
            // country changes, and SaveCommand does not mark them touched.
            var preferenceTableView = new CustomTableView
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BindingContext = this.pageModel
            };

            var billingCell = new ProfileInputCell
            {
                Title = StringResources.AddressPageBillingAddressTitle,
                CellType = ProfileInputCellType.Switch,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "BillingAddress"
            };

            billingCell.SetBinding(ProfileInputCell.IsToggledProperty, new Binding("IsBillingAddress"));

            var shippingCell = new ProfileInputCell
            {
                Title = StringResources.AddressPageShippingAddressTitle,
                CellType = ProfileInputCellType.Switch,
                FontSize = FontHelper.Small,
                BindingContext = this.pageModel,
                AutomationSuffix = "ShippingAddress"
            };

            shippingCell.SetBinding(ProfileInputCell.IsToggledProperty, new Binding("IsShippingAddress"));

            preferenceTableView.AddView(billingCell, StyleIdBilling, true, 44, null, null, CustomTableViewSeparatorType.FullScreen);
            preferenceTableView.AddView(shippingCell, StyleIdShipping, true, 44, null, null, CustomTableViewSeparatorType.FullScreen);

            return preferenceTableView;
        }
    }
}
