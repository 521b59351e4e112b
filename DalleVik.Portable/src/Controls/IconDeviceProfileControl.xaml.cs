/*
 * Defines a framed control whose colour and icon can be bound from the surrounding page, with its
 * visual content built by the compiled XAML in InitializeComponent. Each bindable property has a
 * change callback that writes the new value back through the matching CLR property. That setter
 * then finds the value already stored and returns without further work.
 */
namespace DalleVik.Portable.Controls
{
    using DalleVik.Portable.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconDeviceProfileControl : Frame
    {
        #region Bindable Properties

        /// <summary>
        /// Starts as transparent and binds two-way by default, so a change made inside the control
        /// can flow back to the bound source.
        /// </summary>
        public static BindableProperty DeviceProfileColorProperty =
            BindableProperty.Create(nameof(DeviceProfileColor),
                                    typeof(Color),
                                    typeof(IconDeviceProfileControl),
                                    ColorPalette.Transparent,
                                    BindingMode.TwoWay,
                                    propertyChanged: Handle_OnDeviceProfileColorPropertyChanged);

        public static BindableProperty DeviceIconProperty =
            BindableProperty.Create(nameof(DeviceIcon),
                                    typeof(ColorableImageSource),
                                    typeof(IconDeviceProfileControl),
                                    null,
                                    BindingMode.TwoWay,
                                    propertyChanged: Handle_OnDeviceIconPropertyChanged);

        #endregion

        #region event handlers

        /// <summary>
        /// The pattern match ignores values that are not a Color, so a wrongly typed binding leaves
        /// the property unchanged.
        /// </summary>
        static void Handle_OnDeviceProfileColorPropertyChanged(BindableObject bindable,
                                                               object oldValue,
                                                               object newValue)
        {
            if(newValue is Color color)
            {
                ((IconDeviceProfileControl)bindable).DeviceProfileColor = color;
            }
        }

        /// <summary>
        /// Only ColorableImageSource values pass the pattern match. Null therefore never reaches
        /// the setter through this path, although SetValue has already stored it.
        /// </summary>
        static void Handle_OnDeviceIconPropertyChanged(BindableObject bindable,
                                                       object oldValue,
                                                       object newValue)
        {
            if(newValue is ColorableImageSource icon)
            {
                ((IconDeviceProfileControl)bindable).DeviceIcon = icon;
            }
        }

        #endregion

        #region Properties


        public Color DeviceProfileColor
        {
            get => (Color)GetValue(DeviceProfileColorProperty);
            set
            {
                // Color is a value type, so == compares its components, and assigning an identical
                // colour neither stores nor notifies.
                if(DeviceProfileColor == value)
                {
                    return;
                }
                SetValue(DeviceProfileColorProperty, value);
                OnPropertyChanged(nameof(DeviceProfileColor));
            }
        }


        public ColorableImageSource DeviceIcon
        {
            get => (ColorableImageSource)GetValue(DeviceIconProperty);
            set
            {
                if(Equals(DeviceIcon, value))
                {
                    return;
                }
                SetValue(DeviceIconProperty, value);
                OnPropertyChanged(nameof(DeviceIcon));
            }
        }

        /// <summary>
        /// Converts a fixed image file name into a ColorableImageSource through that type's
        /// explicit cast from string.
        /// </summary>
        static ColorableImageSource DefaultProfileIcon => (ColorableImageSource)"IconSmartPhone.png";

        #endregion

        #region Constructors

        public IconDeviceProfileControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
