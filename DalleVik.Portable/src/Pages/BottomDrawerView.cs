/*
 * Provides the base for panels shown at the bottom of a page: a single-column grid with no padding
 * or spacing that subclasses fill with content, and that reports the height it needs through
 * GetHeight. DrawerHeight starts at 0, and GetHeight treats any non-positive value as "use the
 * full content page height", so a subclass gets a fixed height only once it sets a positive
 * DrawerHeight. IsFullHeight overrides that and always asks for the full page height. Each
 * property setter raises a change notification only when the value actually differs.
 */
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public abstract class BottomDrawerView : Grid
    {
        protected const int PaddingAroundButtonsLarge = 10;
        protected const int PaddingAroundButtonsSmall = 5;
        protected const int PaddingBetweenButtonsLarge = 10;
        protected const int PaddingBetweenButtonsSmall = 5;
        protected const int TableRowHeight = 50;
        protected const int TableDividerWidth = 1;

        DeviceInformationServiceBase _deviceService;

        public BottomDrawerView(DeviceInformationServiceBase deviceService)
        {
            _deviceService = deviceService;
            DrawerHeight = 0;
            BackgroundColor = ColorPalette.LightGray;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            Padding = 0;
            RowSpacing = 0;
            ColumnSpacing = 0;
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
            };
            // Keeps the drawer grid itself out of the accessibility tree; set in the base
            // constructor so each subclass inherits it.
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
        }

        bool _isFullHeight;
        public bool IsFullHeight
        {
            get => _isFullHeight;
            set {
                if (_isFullHeight == value)
                    return;
                _isFullHeight = value;
                OnPropertyChanged();
            }
        }

        double _drawerHeight;
        protected double DrawerHeight
        {
            get => _drawerHeight;
            set {
                if (_drawerHeight == value)
                    return;
                _drawerHeight = value;
                OnPropertyChanged();
            }
        }

        StackLayout _drawerLayout;
        protected StackLayout DrawerLayout
        {
            get => _drawerLayout;
            set
            {
                if (Equals(_drawerLayout, value))
                    return;
                _drawerLayout = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Example: DrawerHeight 0 or -1 gives ContentPageHeight, DrawerHeight 80 with IsFullHeight
        /// false gives 80, and IsFullHeight true gives ContentPageHeight whatever DrawerHeight
        /// holds.
        /// </summary>
        public double GetHeight() => DrawerHeight <= 0 || IsFullHeight ? _deviceService.ContentPageHeight : DrawerHeight;
    }
}
