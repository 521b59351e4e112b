/*
 * A Xamarin.Forms StackLayout that shows a contact's address, phone, website and email as tappable
 * icon cells. Each value set on the view is copied into the ExternalContact held in ContactDealer,
 * and tapping a cell runs one of that object's navigate commands. There are two layouts: the first
 * constructor builds a fixed set of four cells whose spacing comes from the available width, and
 * the second builds one row of buttons from a list of contact types. The *IsVisible properties,
 * which follow the contact values, drive each cell's visibility. Icons are embedded resources
 * chosen by contact type, icon size and app SKU, so iconSize must be set before any cell or image
 * source is created.
 */
using Akavache;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    /// <summary>
    /// Exposes contact values as bindable properties whose change callbacks also write them to
    /// ContactDealer, which therefore must be non-null whenever a value changes.
    /// </summary>
    public class ContactView : StackLayout
    {
        public const int IconSizeSmall = 24;
        /// <summary>
        /// When iconSize equals this value, GetImageSource picks the "Large" resource variant; the
        /// first constructor also uses it as the width of each icon in its spacing math.
        /// </summary>
        public const int IconSizeLarge = 60;

        /// <summary>
        /// The small layout places the label to the right of the icon with this gap, while the
        /// large layout places it under the icon with the gap below.
        /// </summary>
        const int IconLabelSpacingSmall = 10;
        const int IconLabelSpacingLarge = 6;

        #region Members

        /// <summary>
        /// All five property fields are assigned in the static constructor; Address and Phone are
        /// public fields, and the other three are reached through the getter-only properties below.
        /// </summary>
        public static readonly BindableProperty AddressProperty;
        private static BindableProperty coordinateProperty;
        private static BindableProperty emailProperty;
        public static readonly BindableProperty PhoneProperty;
        private static BindableProperty websiteProperty;

        /// <summary>
        /// Read by CreateIconCell and GetImageSource, so each constructor sets it before building
        /// any cell.
        /// </summary>
        private int iconSize;
        /// <summary>
        /// Only the first constructor sets this; the second leaves it false, so its cells get the
        /// large-layout alignment and spacing even though their icons are small.
        /// </summary>
        private bool layoutWithSmallIcons;

        #endregion

        #region Properties

        public static BindableProperty CoordinateProperty
        {
            get
            {
                return coordinateProperty;
            }
        }
        public static BindableProperty EmailProperty
        {
            get
            {
                return emailProperty;
            }
        }
        public static BindableProperty WebsiteProperty
        {
            get
            {
                return websiteProperty;
            }
        }

        public Address Address
        {
            get
            {
                return (Address)GetValue(AddressProperty);
            }
            set
            {
                // SetValue fires the property-changed callback, which assigns Address again; this
                // check makes that nested call return at once instead of recursing.
                if (Address == value)
                    return;

                SetValue(AddressProperty, value);
                OnPropertyChanged("AddressFormatted");
                OnPropertyChanged("AddressIsVisible");
                OnPropertyChanged("Address");
            }
        }

        public GeoCoordinate Coordinate
        {
            get
            {
                return (GeoCoordinate)GetValue(CoordinateProperty);
            }
            set
            {
                // Unlike Address, Email, Phone and Website, this setter has no equality check
                // before SetValue.
                SetValue(CoordinateProperty, value);
                OnPropertyChanged("Coordinate");
            }
        }

        public string AddressFormatted
        {
            get
            {

                // Returning an empty string instead of null gives label bindings text to show when
                // there is no address.
                if (Address == null)
                    return string.Empty;
                return Address.AddressFormatted;
            }
        }

        public ImageSource AddressIconImageSource
        {
            get
            {
                return GetImageSource(ContactType.Address);
            }
        }

        public bool AddressIsVisible
        {
            get
            {
                // Visibility depends only on City, so an address whose city is blank or whitespace
                // stays hidden even if other fields are filled.
                if (Address == null)
                    return false;
                return !string.IsNullOrWhiteSpace(Address.City);
            }
        }

        /// <summary>
        /// Receives every contact value through the bindable-property callbacks and supplies the
        /// commands run on tap; both constructors create a new one before any binding can fire.
        /// </summary>
        ExternalContact contactDealer;
        public ExternalContact ContactDealer
        {
            get
            {
                return contactDealer;
            }
            set
            {
                if (contactDealer == value)
                    return;
               
                contactDealer = value;
                OnPropertyChanged("ContactDealer");
            }
        }

        public string Email
        {
            get
            {
                return (string)GetValue(EmailProperty);
            }
            set
            {
                if (string.Equals(Email, value, StringComparison.OrdinalIgnoreCase))
                    return;

                SetValue(EmailProperty, value);
                OnPropertyChanged("EmailIsVisible");
                OnPropertyChanged("Email");
            }
        }

        public ImageSource EmailIconImageSource
        {
            get
            {
                return GetImageSource(ContactType.Email);
            }
        }

        public bool EmailIsVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Email);
            }
        }

        public string Phone
        {
            get
            {
                return (string)GetValue(PhoneProperty);
            }
            set
            {
                // Phone numbers are compared case-insensitively like Email, so the same early
                // return ends the callback's second assignment.
                if (string.Equals(Phone, value, StringComparison.OrdinalIgnoreCase))
                    return;

                SetValue(PhoneProperty, value);
                OnPropertyChanged("PhoneIsVisible");
                OnPropertyChanged("Phone");
            }
        }


        public ImageSource PhoneIconImageSource
        {
            get
            {
                return GetImageSource(ContactType.Phone);
            }
        }

        public bool PhoneIsVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Phone);
            }
        }

        public string Website
        {
            get
            {
                return (string)GetValue(WebsiteProperty);
            }
            set
            {
                if (string.Equals(Website, value, StringComparison.OrdinalIgnoreCase))
                    return;

                SetValue(WebsiteProperty, value);
                OnPropertyChanged("WebsiteIsVisible");
                OnPropertyChanged("Website");
            }
        }

        public ImageSource WebsiteIconImageSource
        {
            get
            {
                return GetImageSource(ContactType.Website);
            }
        }

        public bool WebsiteIsVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Website);
            }
        }
        #endregion

        /// <summary>
        /// Each callback runs the same steps: it assigns the instance property again, which the
        /// equality checks turn into a no-op for every property except Coordinate, copies the value
        /// to ContactDealer, and raises the derived visibility or text notifications. Defaults are
        /// null for Address, a new GeoCoordinate for Coordinate and empty strings for the rest, all
        /// two-way.
        /// </summary>
        static ContactView()
        {

            AddressProperty = BindableProperty.Create<ContactView, Address>(ctrl => ctrl.Address, null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
             {
                 var cntrl = (ContactView)bindable;
                 cntrl.Address = newValue;
                 // ContactDealer must exist at this point; both constructors assign it before any
                 // binding can push a value.
                 cntrl.ContactDealer.Address = newValue;
                 cntrl.OnPropertyChanged("AddressFormatted");
                 cntrl.OnPropertyChanged("AddressIsVisible");
             });
            coordinateProperty = BindableProperty.Create<ContactView, GeoCoordinate>(ctrl => ctrl.Coordinate, new GeoCoordinate(), BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
            {
                var cntrl = (ContactView)bindable;
                cntrl.Coordinate = newValue;
                cntrl.ContactDealer.Coordinate = newValue;
                cntrl.OnPropertyChanged("Coordinate");
            });
            emailProperty = BindableProperty.Create<ContactView, string>(ctrl => ctrl.Email, string.Empty, BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
            {
                var cntrl = (ContactView)bindable;
                cntrl.Email = newValue;
                cntrl.ContactDealer.EmailAddress = newValue;
                cntrl.OnPropertyChanged("EmailIsVisible");
            });
            PhoneProperty = BindableProperty.Create<ContactView, string>(ctrl => ctrl.Phone, string.Empty, BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
            {
                var cntrl = (ContactView)bindable;
                cntrl.Phone = newValue;
                cntrl.ContactDealer.Phone = newValue;
                cntrl.OnPropertyChanged("PhoneIsVisible");
            });
            websiteProperty = BindableProperty.Create<ContactView, string>(ctrl => ctrl.Website, string.Empty, BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
            {
                var cntrl = (ContactView)bindable;
                cntrl.Website = newValue;
                cntrl.ContactDealer.Website = newValue;
                cntrl.OnPropertyChanged("WebsiteIsVisible");
            });
           
        }

        /// <summary>
        /// Builds the four fixed cells; layoutWithSmallIcons chooses between a centered horizontal
        /// row of large icons and a vertical list of small icons with labels.
        /// </summary>
        public ContactView(bool layoutWithSmallIcons, double dipWidth, int maxItems = 4)
        {
            this.layoutWithSmallIcons = layoutWithSmallIcons;
            ContactDealer = new ExternalContact();
            HorizontalOptions = LayoutOptions.Start;
            Orientation = StackOrientation.Horizontal;
            VerticalOptions = LayoutOptions.Fill;
            var padding = 0;
            var topBottomPadding = 10;
            if (!layoutWithSmallIcons)
            {
                // Worked example: dipWidth 360 and maxItems 4 give 360 − 240 = 120 free width,
                // split into 5 gaps and halved, which is 12. A width under maxItems × 60 gives a
                // negative value.
                var iconAreaSize = dipWidth - (maxItems * IconSizeLarge);
                var spacing = ((iconAreaSize / (maxItems+ 1))/2.0);
                // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order,
                // so Android uses a fixed 30 and the others use the computed spacing, both between
                // cells and as side padding.
                Spacing = Device.OnPlatform<double>(spacing, 30, spacing);
                var xspacing = Device.OnPlatform<double>(spacing, 30, spacing);
                Padding = new Thickness(xspacing, topBottomPadding, xspacing, topBottomPadding);
                
                HorizontalOptions = LayoutOptions.Center;
            }
            iconSize = IconSizeLarge;
            // The small layout overrides the orientation and padding set earlier, leaving
            // horizontal padding at zero and spacing at 10.
            if (this.layoutWithSmallIcons)
            {
                iconSize = IconSizeSmall;
                Orientation = StackOrientation.Vertical;
                Padding = new Thickness(padding, topBottomPadding, padding, topBottomPadding);
                this.Spacing = 10;
            }
            // The static label text "Directions" is kept only in the large layout; later in this
            // constructor the small layout rebinds the label to the formatted address.
            var addressIconFrame = CreateIconCell("Directions");
            // These bindings resolve against this view because CreateIconCell sets BindingContext
            // to this.
            addressIconFrame.SetBinding<ContactView>(IconCell.IconImageSourceProperty, v => v.AddressIconImageSource);
            addressIconFrame.SetBinding<ContactView>(VisualElement.IsVisibleProperty, v => v.AddressIsVisible);
            var addressTapGesture = new TapGestureRecognizer();
            addressTapGesture.Tapped += (sender, e) =>
            {
                //Handle the event  
                ContactDealer.NavigateToAddressCommand.Execute(null);
            };
            // Each tap handler reads ContactDealer when the tap happens, so a replaced
            // ContactDealer's commands are the ones executed, always with a null parameter.
            addressIconFrame.GestureRecognizers.Add(addressTapGesture);
            //phone
            var phoneIconFrame = CreateIconCell("Call");
            phoneIconFrame.SetBinding<ContactView>(IconCell.IconImageSourceProperty, v => v.PhoneIconImageSource);
            phoneIconFrame.SetBinding<ContactView>(VisualElement.IsVisibleProperty, v => v.PhoneIsVisible);
            var phoneTapGesture = new TapGestureRecognizer();
            phoneTapGesture.Tapped += (sender, e) =>
            {
                //Handle the event  
                ContactDealer.NavigateToPhoneCommand.Execute(null);
            };
            phoneIconFrame.GestureRecognizers.Add(phoneTapGesture);
            var websiteIconFrame = CreateIconCell("Website");
            websiteIconFrame.SetBinding<ContactView>(IconCell.IconImageSourceProperty, v => v.WebsiteIconImageSource);
            websiteIconFrame.SetBinding<ContactView>(VisualElement.IsVisibleProperty, v => v.WebsiteIsVisible);
            var websiteTapGesture = new TapGestureRecognizer();
            websiteTapGesture.Tapped += (sender, e) =>
            {
                //Handle the event  
                ContactDealer.NavigateToWebsiteCommand.Execute(null);
            };
            websiteIconFrame.GestureRecognizers.Add(websiteTapGesture);
            var emailIconFrame = CreateIconCell("Email");
            emailIconFrame.SetBinding<ContactView>(IconCell.IconImageSourceProperty, v => v.EmailIconImageSource);
            emailIconFrame.SetBinding<ContactView>(VisualElement.IsVisibleProperty, v => v.EmailIsVisible);
            var emailTapGesture = new TapGestureRecognizer();
            emailTapGesture.Tapped += (sender, e) =>
            {
                //Handle the event  
                ContactDealer.NavigateToEmailCommand.Execute(null);
            };
            emailIconFrame.GestureRecognizers.Add(emailTapGesture);
            // In the small layout each label shows the live value instead of the static caption
            // given to CreateIconCell.
            if (this.layoutWithSmallIcons)
            {
                addressIconFrame.SetBinding<ContactView>(IconCell.IconLabelTextProperty,v => v.AddressFormatted);
                phoneIconFrame.SetBinding<ContactView>(IconCell.IconLabelTextProperty, v => v.Phone);
                websiteIconFrame.SetBinding<ContactView>(IconCell.IconLabelTextProperty, v => v.Website);
                emailIconFrame.SetBinding<ContactView>(IconCell.IconLabelTextProperty, v => v.Email);
            }

            
            // Children are added in a fixed order, address, phone, website, email, whatever their
            // visibility.
            Children.Add(addressIconFrame);
            Children.Add(phoneIconFrame);
            Children.Add(websiteIconFrame);
            Children.Add(emailIconFrame);
        }

        public static readonly BindableProperty SaveCommandProperty = BindableProperty.Create(nameof(SaveCommand), typeof(ICommand), typeof(ContactView));

        /// <summary>
        /// Changing IsSaved raises a notification for SaveIconImageSource, so the Save button's
        /// icon binding picks up the saved or unsaved image.
        /// </summary>
        public static readonly BindableProperty IsSavedProperty = BindableProperty.Create(nameof(IsSaved), typeof(bool), typeof(ContactView), false,
            propertyChanged: (bindable, oldValue, newValue) => ((ContactView)bindable).OnPropertyChanged(nameof(SaveIconImageSource)));

        public static readonly BindableProperty InfoCommandProperty = BindableProperty.Create(nameof(InfoCommand), typeof(ICommand), typeof(ContactView));

        /// <summary>
        /// Created only by the second constructor; in views built by the first constructor this
        /// stays null, which AddCustomButton does not check.
        /// </summary>
        private readonly StackLayout buttonRow;

        /// <summary>
        /// One row of buttons, one per contact type in the given order; AddCustomButton appends more. A phone or message
        /// button whose unknown-number error is shown stays visible without a number and reports it when tapped.
        /// </summary>
        public ContactView(bool includeBorderline, ContactType[] contactTypesForButtons, bool hintButtonVisible = false, bool showUnknownNumberError = false, bool showUnknownMessageError = false, bool inDrawer = true)
        {
            // Builds the row of buttons; the outer layout keeps its default vertical orientation,
            // so the optional BorderLine sits below the row.
            ContactDealer = new ExternalContact();
            iconSize = IconSizeSmall;
            Spacing = 0;
            // Inside a drawer the row fills the width; otherwise it hugs the start edge.
            buttonRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20, HorizontalOptions = inDrawer ? LayoutOptions.FillAndExpand : LayoutOptions.Start };
            Children.Add(buttonRow);
            if (includeBorderline)
                Children.Add(new BorderLine());
            foreach (var type in contactTypesForButtons)
            {
                // With hints on, the label is the enum name, such as "Phone"; otherwise the cell
                // has no label text.
                var button = CreateIconCell(hintButtonVisible ? type.ToString() : null);
                // Set directly rather than bound, so the icon reflects iconSize and the SKU at
                // construction; the Save case replaces it with a binding.
                button.IconImageSource = GetImageSource(type);
                // Declared inside the loop, so each button's closure captures its own action.
                Action tapped;
                switch (type)
                {
                    case ContactType.Address:
                        button.SetBinding<ContactView>(VisualElement.IsVisibleProperty, v => v.AddressIsVisible);
                        tapped = () => ContactDealer.NavigateToAddressCommand.Execute(null);
                        break;
                    case ContactType.Email:
                        button.SetBinding<ContactView>(VisualElement.IsVisibleProperty, v => v.EmailIsVisible);
                        tapped = () => ContactDealer.NavigateToEmailCommand.Execute(null);
                        break;
                    case ContactType.Website:
                        button.SetBinding<ContactView>(VisualElement.IsVisibleProperty, v => v.WebsiteIsVisible);
                        tapped = () => ContactDealer.NavigateToWebsiteCommand.Execute(null);
                        break;
                    case ContactType.Phone:
                    case ContactType.Message:
                        // The ternary picks the flag for this button's type; when that error flag
                        // is on, no visibility binding is set, so the button shows even without a
                        // number.
                        if (!(type == ContactType.Phone ? showUnknownNumberError : showUnknownMessageError))
                            button.SetBinding<ContactView>(VisualElement.IsVisibleProperty, v => v.PhoneIsVisible);
                        if (type == ContactType.Phone)
                            tapped = () => ContactDealer.NavigateToPhoneCommand.Execute(null);
                        else
                            tapped = () =>
                            {
                                // The check runs at tap time. Digits and '+' are kept: "+47 123 45
                                // 678" becomes "sms:+4712345678". Without a number, the error is
                                // logged through ContactDealer instead.
                                if (PhoneIsVisible)
                                    Device.OpenUri(new Uri("sms:" + System.Text.RegularExpressions.Regex.Replace(Phone, @"[^\d+]", string.Empty)));
                                else
                                    ContactDealer.LogError("message");
                            };
                        break;
                    case ContactType.Save:
                        // Binding the image source to SaveIconImageSource lets the icon switch
                        // with IsSaved; a null SaveCommand makes the tap do nothing.
                        button.SetBinding<ContactView>(IconCell.IconImageSourceProperty, v => v.SaveIconImageSource);
                        tapped = () => SaveCommand?.Execute(null);
                        break;
                    // Info and any type not listed above run InfoCommand, which also does nothing
                    // when unset.
                    default:
                        tapped = () => InfoCommand?.Execute(null);
                        break;
                }
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => tapped();
                button.GestureRecognizers.Add(tap);
                buttonRow.Children.Add(button);
            }
        }

        /// <summary>
        /// No border line, and three buttons in the order phone, address, info; the defaults leave
        /// hint labels off and hide the phone button when there is no number.
        /// </summary>
        public static ContactView CreateForDealerWidget() => new ContactView(false, new[] { ContactType.Phone, ContactType.Address, ContactType.Info });

        public ICommand SaveCommand
        {
            get => (ICommand)GetValue(SaveCommandProperty);
            set => SetValue(SaveCommandProperty, value);
        }

        public bool IsSaved
        {
            get => (bool)GetValue(IsSavedProperty);
            set => SetValue(IsSavedProperty, value);
        }

        public ICommand InfoCommand
        {
            get => (ICommand)GetValue(InfoCommandProperty);
            set => SetValue(InfoCommandProperty, value);
        }

        /// <summary>
        /// The saved state uses a fixed file image rather than an embedded resource, so it does not
        /// vary with icon size or SKU.
        /// </summary>
        public ImageSource SaveIconImageSource => IsSaved ? ImageSource.FromFile("IconSavedBlack.png") : GetImageSource(ContactType.Save);

        /// <summary>
        /// Appends after the type buttons, inside the same row.
        /// </summary>
        public void AddCustomButton(View button) => buttonRow.Children.Add(button);

        /// <summary>
        /// Layout choices depend on layoutWithSmallIcons and the icon size on iconSize, so both
        /// must be set before this is called.
        /// </summary>
        private IconCell CreateIconCell(string staticText)
        {
            var horizOption = LayoutOptions.CenterAndExpand;
            var spacing = IconLabelSpacingLarge;
            var textAlign = IconCellTextAlignment.Bottom;
            if (layoutWithSmallIcons)
            {
                textAlign = IconCellTextAlignment.Right;
                horizOption = LayoutOptions.Start;
                spacing = IconLabelSpacingSmall;
            }
            // Setting BindingContext to this is what lets the ContactView-typed bindings made on
            // the returned cell resolve.
            return new IconCell
            {
                IconLabelText = staticText,
                Spacing = spacing,
                HorizontalOptions = horizOption,
                IconSize  = iconSize,
                TextAlignment = textAlign,
                BindingContext = this
            };
        }

        /// <summary>
        /// Builds the embedded resource name from the enum name, an optional size token and an
        /// optional SKU token. For example, Phone at the large size in the SNO SKU gives
        /// "DalleVik.Portable.Resources.ContactIconPhoneLargeSNO.png", and small in another SKU
        /// gives "...ContactIconPhone.png". The named resource must exist under exactly that name.
        /// </summary>
        private ImageSource GetImageSource(ContactType name)
        {
            var sizeToken = string.Empty;
            if(iconSize == ContactView.IconSizeLarge)
            {
                sizeToken = "Large";
            }
            var appSku = string.Empty;
            if(AppConfig.AppSku == AppSku.SNO)
            {
                appSku = "SNO";
            }
            var resourceName = string.Format("DalleVik.Portable.Resources.ContactIcon{0}{1}{2}.png", name, sizeToken,appSku);
            return ImageSource.FromResource(resourceName);
        }
    }
}
