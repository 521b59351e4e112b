/*
 * A tappable Xamarin.Forms control built as a one-cell Grid that stacks two visual layers, default
 * and selected, beneath a transparent Button that receives taps. Each layer has a Button used only
 * as a background, a tintable icon and, unless the icon type is CenterNoText, a label. Bindable
 * properties push colors, text and sizes into the matching child views from their change
 * callbacks. The color type and icon type given at construction decide the default palette, the
 * fonts, and whether icon and label sit in a horizontal stack, a vertical stack or straight in the
 * cell. A tap checks IsButtonEnabled, flips the private selected flag and cross-fades the layers
 * by opacity. Toggle buttons keep the new state and run Command, by default with IsSelected as
 * parameter; other buttons flash the selected layer, run Command with CommandParameter and fade
 * back, while isAnimating keeps transitions from overlapping.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using Acr.UserDialogs;
using Splat;
using Xamarin.Forms;
using DalleVik.Portable.Effects;

namespace DalleVik.Portable.Controls
{
    /// <summary>
    /// The Grid is the whole control: one row and one star column, whose single cell holds every
    /// layer. IEnableLogger supplies the this.Log() call used when a disabled button is tapped.
    /// </summary>
    public class SkuButton : Grid, IEnableLogger
    {
        /// <summary>
        /// Height presets in device units. InitializeView starts every instance at
        /// ButtonHeightStandard (44); assigning one of the others to ButtonHeight resizes the row
        /// through UpdateHeights.
        /// </summary>
        public const int ButtonHeightExtraLarge = 105;
        public const int ButtonHeightLarge = 75;
        public const int ButtonHeightStandard = 44;
        public const int ButtonPadding = 8;
        /// <summary>
        /// FadeTo durations in milliseconds. Icons and labels fade in over FadeInSpeed and
        /// everything fades out over FadeOutSpeed; backgrounds fade in over a fixed 50 ms in
        /// ShowBackgroundWithAnimation.
        /// </summary>
        public const int FadeInSpeed = 100;
        /// <summary>
        /// Pause added after each cross-fade. The main constructor passes both values, plus 0, to
        /// LegacyFunctions.OnPlatform and stores the result in fadeDelay.
        /// </summary>
        public const int FadeDelayForAndroid = 50;
        public const int FadeDelayForIos = 50;
        public const int FadeOutSpeed = 100;
        /// <summary>
        /// Cap in milliseconds on each half of a non-toggle tap. Traced with fadeDelay 50: the show
        /// phase takes max(50, 100) = 100 ms of fades plus 50 ms of delay, so 150 ms, and ends
        /// before the 200 ms cap; with slower fades the cap would end the wait first.
        /// </summary>
        public const int FadeTimeout = 200;

        /// <summary>
        /// Buttons used only as colored, bordered, rounded background layers. They are kept out of
        /// the accessibility tree and sit below the transparent tap target in the grid's stacking
        /// order.
        /// </summary>
        private Button backgroundDefault;
        /// <summary>
        /// Backing field of ButtonHeight; it is 0 until InitializeView assigns
        /// ButtonHeightStandard.
        /// </summary>
        private double backgroundHeight;
        private Button backgroundSelected;
        private int borderWidthDefault;
        private int borderWidthSelected;
        /// <summary>
        /// Transparent Button added last to the cell, so it lies over every other layer and
        /// receives the taps. Its Command is the internal CommandEx from InitializeButton, not the
        /// public Command.
        /// </summary>
        private Button button;
        /// <summary>
        /// Assigned only in InitializeView. colorType picks the default palette and iconType picks
        /// the layout and fonts; the views built from them are never rebuilt.
        /// </summary>
        private SkuButtonColorType colorType;
        /// <summary>
        /// Extra wait after each fade phase. Only the main constructor sets it; the
        /// background-image constructor leaves it at 0.
        /// </summary>
        private int fadeDelay;
        private double fontSizeDefault;
        private double fontSizeSelected;
        private SkuButtonIconType iconType;
        private ColorableImage iconDefault;
        private ColorableImage iconSelected;
        /// <summary>
        /// The real selection state. The IsSelected getter returns this field rather than
        /// IsSelectedProperty, and the tap path flips the field directly, which skips the
        /// IsSelected setter with its PropertyChanged and UpdateDisplayState call.
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// True for the span of one UpdateDisplayState. While it is set, taps are dropped, and
        /// external IsSelected changes are not animated but are picked up afterwards by
        /// CheckForPendingChangeToSelectedState.
        /// </summary>
        private bool isAnimating;
        /// <summary>
        /// Read only in InitializeView, so the main constructor must assign it before that call.
        /// When true, each label gets TextAutoFontSizeEffect and is held to one unwrapped line.
        /// </summary>
        private bool autoFontSize;
        /// <summary>
        /// Both labels stay null when iconType is CenterNoText, which is why most label accesses
        /// below are null-checked.
        /// </summary>
        private Label labelDefault;
        private Label labelSelected;

        /// <summary>
        /// Starts from the app SKU check and may be overridden by the main constructor. When true,
        /// boldness is expressed through FontAttributes and GetFontFamily returns
        /// CustomFontFamily.None instead of a custom family.
        /// </summary>
        private bool useSystemFont = AppConfig.AppSku == AppSku.SLG;
        /// <summary>
        /// Default true: a toggle tap writes IsSelected into CommandParameter before running
        /// Command.
        /// </summary>
        private bool overrideCommandParamenterWithIsSelected = true;

        /// <summary>
        /// The consumer's command. It is never attached to the inner button;
        /// UpdateDisplayWithToggle and UpdateDisplayNoToggle execute it after the fade, so it runs
        /// only for taps that pass the animation and enabled checks.
        /// </summary>
        public static BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(CommandEx), typeof(SkuButton), null, BindingMode.OneWay,
                null, (bindable, oldValue, newValue) => { ((SkuButton) bindable).Command = (CommandEx) newValue; });

        /// <summary>
        /// The color properties do their work in these change callbacks, which write the value
        /// straight into the matching layer view. The callbacks dereference the layer without a
        /// null check, so they rely on InitializeView having created the layers.
        /// </summary>
        public static BindableProperty BackgroundColorDefaultProperty =
            BindableProperty.Create(
                nameof(BackgroundColorDefault),
                typeof(Color),
                typeof(SkuButton),
                Color.Transparent,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    ((SkuButton) bindable).backgroundDefault.BackgroundColor = (Color) newValue;
                });

        public static BindableProperty BackgroundColorSelectedProperty =
            BindableProperty.Create(
                nameof(BackgroundColorSelected),
                typeof(Color),
                typeof(SkuButton),
                Color.Transparent,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    ((SkuButton) bindable).backgroundSelected.BackgroundColor =
                        (Color) newValue;
                });

        public static BindableProperty BorderColorDefaultProperty =
            BindableProperty.Create(
                nameof(BorderColorDefault),
                typeof(Color),
                typeof(SkuButton),
                Color.Transparent,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    ((SkuButton) bindable).backgroundDefault.BorderColor = (Color) newValue;
                });

        public static BindableProperty BorderColorSelectedProperty =
            BindableProperty.Create(nameof(BorderColorSelected), typeof(Color), typeof(SkuButton), Color.Transparent,
                BindingMode.OneWay, null,
                (bindable, oldValue, newValue) =>
                {
                    ((SkuButton) bindable).backgroundSelected.BorderColor = (Color) newValue;
                });

        /// <summary>
        /// The default 10 never reaches the layer: a bindable property's change callback does not
        /// run for its default value, so the background Button keeps its own CornerRadius until a
        /// value is assigned.
        /// </summary>
        public static BindableProperty BorderRadiusDefaultProperty =
            BindableProperty.Create(
                nameof(BorderRadiusDefault),
                typeof(int),
                typeof(SkuButton),
                10,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    ((SkuButton) bindable).backgroundDefault.CornerRadius = (int) newValue;
                });

        public static BindableProperty BorderRadiusSelectedProperty =
            BindableProperty.Create(
                nameof(BorderRadiusSelected),
                typeof(int),
                typeof(SkuButton),
                10,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    ((SkuButton) bindable).backgroundSelected.CornerRadius = (int) newValue;
                });

        /// <summary>
        /// Passed to Command.Execute. For toggle buttons with
        /// OverrideCommandParamenterWithIsSelected set, UpdateDisplayWithToggle replaces it with
        /// the boxed IsSelected value before each execution.
        /// </summary>
        public static BindableProperty CommandParameterProperty =
            BindableProperty.Create(
                nameof(CommandParameter),
                typeof(object),
                typeof(SkuButton),
                null,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) => { ((SkuButton) bindable).CommandParameter = newValue; });

        public static BindableProperty IconColorDefaultProperty =
            BindableProperty.Create(nameof(IconColorDefault), typeof(Color), typeof(SkuButton), Color.Transparent,
                BindingMode.OneWay, null,
                (bindable, oldValue, newValue) => { ((SkuButton) bindable).iconDefault.TintColor = (Color) newValue; });

        public static BindableProperty IconColorSelectedProperty =
            BindableProperty.Create(
                nameof(IconColorSelected),
                typeof(Color),
                typeof(SkuButton),
                Color.Transparent,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) => { ((SkuButton) bindable).iconSelected.TintColor = (Color) newValue; });

        /// <summary>
        /// Each icon gets its own ColorableImageSource built from the same file name, so the two
        /// layers show one image that differs only by the IconColorDefault and IconColorSelected
        /// tints.
        /// </summary>
        public static BindableProperty IconFileNameProperty =
            BindableProperty.Create(
                nameof(IconFileName),
                typeof(string),
                typeof(SkuButton),
                null,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    ((SkuButton) bindable).IconFileName = (string) newValue;
                    ((SkuButton) bindable).iconDefault.ColorableImageSource = new ColorableImageSource((string) newValue);
                    ((SkuButton) bindable).iconSelected.ColorableImageSource = new ColorableImageSource((string) newValue);
                });

        /// <summary>
        /// Icon heights come from SetIconSize, which runs from this callback and again from the
        /// IconSize setter.
        /// </summary>
        public static BindableProperty IconSizeProperty =
            BindableProperty.Create(
                nameof(IconSize),
                typeof(SkuButtonIconSize),
                typeof(SkuButton),
                SkuButtonIconSize.Default,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) => { ((SkuButton) bindable).SetIconSize((SkuButtonIconSize) newValue); });

        /// <summary>
        /// The default is true, so the callback does not run at construction and the layers start
        /// in their configured colors. Setting false recolors backgrounds, borders, labels and
        /// icons gray through UpdateButtonIsEnabledStates.
        /// </summary>
        public static BindableProperty IsButtonEnabledProperty =
            BindableProperty.Create(
                nameof(IsButtonEnabled),
                typeof(bool),
                typeof(SkuButton),
                true,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    ((SkuButton) bindable).UpdateButtonIsEnabledStates((bool) newValue);
                }
                );

        /// <summary>
        /// Only forwards into the IsSelected property; the state itself lives in isSelected. A tap
        /// flips the field without touching this bindable value, so the two can differ: bound
        /// false, a tap makes IsSelected true, and a later binding update to true finds the setter
        /// already equal and does nothing.
        /// </summary>
        public static BindableProperty IsSelectedProperty =
            BindableProperty.Create(
                nameof(IsSelected),
                typeof(bool),
                typeof(SkuButton),
                false,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) => { ((SkuButton) bindable).IsSelected = (bool) newValue; }
            );

        /// <summary>
        /// The null checks cover CenterNoText buttons, which have no labels.
        /// </summary>
        public static BindableProperty LabelPaddingProperty = BindableProperty.Create(
            nameof(LabelPadding),
            typeof(Thickness),
            typeof(SkuButton),
            new Thickness(0),
            BindingMode.OneWay,
            null,
            (bindable, oldValue, newValue) =>
            {
                if (((SkuButton) bindable).labelDefault != null)
                    ((SkuButton) bindable).labelDefault.Padding = (Thickness) newValue;
                if (((SkuButton) bindable).labelSelected != null)
                    ((SkuButton) bindable).labelSelected.Padding = (Thickness) newValue;
            });

        /// <summary>
        /// Text color callbacks skip missing labels, so for CenterNoText the value is stored but
        /// nothing displays it.
        /// </summary>
        public static BindableProperty TextColorDefaultProperty =
            BindableProperty.Create(
                nameof(TextColorDefault),
                typeof(Color),
                typeof(SkuButton),
                ColorPalette.Transparent,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    if (((SkuButton) bindable).labelDefault != null)
                        ((SkuButton) bindable).labelDefault.TextColor = (Color) newValue;
                });

        public static BindableProperty TextColorSelectedProperty =
            BindableProperty.Create(
                nameof(TextColorSelected),
                typeof(Color),
                typeof(SkuButton),
                ColorPalette.Transparent,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    if (((SkuButton) bindable).labelSelected != null)
                        ((SkuButton) bindable).labelSelected.TextColor = (Color) newValue;
                });

        /// <summary>
        /// The stored property keeps the raw string, and only the label receives the uppercased
        /// copy, so SetIsTextUppercase can later restore the original case. A null value clears the
        /// label text.
        /// </summary>
        public static BindableProperty TextDefaultProperty =
            BindableProperty.Create(
                nameof(TextDefault),
                typeof(string),
                typeof(SkuButton),
                null,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    var button = (SkuButton) bindable;
                    
                    if (button == null)
                        return;

                    if (button.labelDefault != null)
                    {
                        if (newValue == null)
                        {
                            button.labelDefault.Text = null;
                            return;
                        }

                        // Example: TextDefault "Sign in" with TextUppercase true shows "SIGN IN",
                        // while TextDefault still returns "Sign in". ToUpper uses the current
                        // culture.
                        button.labelDefault.Text = button.TextUppercase ? ((string) newValue).ToUpper() : (string) newValue;
                    }
                });

        public static BindableProperty TextSelectedProperty =
            BindableProperty.Create(
                nameof(TextSelected),
                typeof(string),
                typeof(SkuButton),
                null,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    var button = (SkuButton) bindable;
                    
                    if (button.labelSelected != null)
                    {
                        if (newValue == null)
                        {
                            button.labelSelected.Text = null;
                            return;
                        }

                        button.labelSelected.Text = button.TextUppercase ? ((string)newValue).ToUpper() : (string) newValue;
                    }
                });

        /// <summary>
        /// Default true. Changing it rewrites both label texts from TextDefault and TextSelected
        /// through SetIsTextUppercase.
        /// </summary>
        public static BindableProperty TextUppercaseProperty =
            BindableProperty.Create(
                nameof(TextUppercase),
                typeof(bool),
                typeof(SkuButton),
                true,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) => { ((SkuButton)bindable).SetIsTextUppercase((bool)newValue); });

        /// <summary>
        /// Default true. SetLabelFontValues reads it for the initial fonts, and later changes go
        /// through SetIsBold.
        /// </summary>
        public static BindableProperty TextBoldProperty =
            BindableProperty.Create(
                nameof(TextBold),
                typeof(bool),
                typeof(SkuButton),
                true,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) => { ((SkuButton)bindable).SetIsBold((bool)newValue); });

        /// <summary>
        /// The callback does no view work; the Image created in SetDefaultGrid binds to this
        /// property for its source and visibility.
        /// </summary>
        public static BindableProperty BackgroundImageProperty =
           BindableProperty.Create(
                nameof(BackgroundImage),
                typeof(string),
                typeof(SkuButton),
                null,
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) => { ((SkuButton)bindable).BackgroundImage = (string)newValue; });

        /// <summary>
        /// The margin goes to both icons; the checks guard against icons that have not been created
        /// yet.
        /// </summary>
        public static BindableProperty IconMarginProperty =
            BindableProperty.Create(
                nameof(IconMargin),
                typeof(Thickness),
                typeof(SkuButton),
                new Thickness(0),
                BindingMode.OneWay,
                null,
                (bindable, oldValue, newValue) =>
                {
                    var button = (SkuButton)bindable;

                    if (button.iconDefault != null)
                    {
                        button.iconDefault.Margin = (Thickness) newValue;
                    }

                    if (button.iconSelected != null)
                    {
                        button.iconSelected.Margin = (Thickness) newValue;
                    }
                });

        /// <summary>
        /// Parameterless constructor: a white button with a centered label and no icon.
        /// </summary>
        public SkuButton() : this(SkuButtonColorType.DefaultWhite, SkuButtonIconType.None)
        {
        }

        /// <summary>
        /// useSystemFont and autoFontSize must be stored before InitializeView, because the font
        /// setup and the auto-size effect read them there. A null useSystemFont keeps the SKU-based
        /// field default.
        /// </summary>
        public SkuButton(
            SkuButtonColorType colorType = SkuButtonColorType.DefaultWhite,
            SkuButtonIconType iconType = SkuButtonIconType.None,
            bool? useSystemFont = null,
            bool autoFontSize = false)
        {
            if (useSystemFont != null)
                this.useSystemFont = (bool) useSystemFont;

            // Both platform constants are 50, so fadeDelay ends up 50 or 0.
            fadeDelay = LegacyFunctions.OnPlatform(FadeDelayForIos, FadeDelayForAndroid, 0);
            this.autoFontSize = autoFontSize;
            InitializeView(colorType, iconType);
        }

        public SkuButton(SkuButtonColorType colorType, SkuButtonIconType iconType)
            : this(colorType, iconType, null, false)
        {
        }

        /// <summary>
        /// This constructor does not chain to the main one: fadeDelay stays 0, and useSystemFont
        /// and autoFontSize keep their field defaults. InitializeView runs with the default
        /// colorType DefaultWhite, so SetDefaultColorValues then assigns the white-based palette.
        /// </summary>
        public SkuButton(string backgroundImage, SkuButtonIconType iconType = SkuButtonIconType.None)
        {
            BackgroundImage = backgroundImage;
            BackgroundColorDefault = ColorPalette.Transparent;
            BackgroundColorSelected = ColorPalette.Transparent;
            InitializeView(iconType: iconType);
        }

        /// <summary>
        /// Chains with icon type None, so both labels exist and their alignment can be set once the
        /// chained constructor returns.
        /// </summary>
        public SkuButton(TextAlignment textAlignment, bool? useSystemFont = null)
            : this(SkuButtonColorType.DefaultWhite, SkuButtonIconType.None, useSystemFont)
        {
            labelDefault.HorizontalTextAlignment = textAlignment;
            labelSelected.HorizontalTextAlignment = textAlignment;
        }

        #region Properties

        /// <summary>
        /// Every wrapper in this region compares first, so assigning the current value does
        /// nothing. Otherwise SetValue stores the value and runs the property's change callback,
        /// which is where the views are updated.
        /// </summary>
        public Color BackgroundColorDefault
        {
            get => (Color)GetValue(BackgroundColorDefaultProperty);
            set
            {
                if (BackgroundColorDefault == value)
                    return;

                SetValue(BackgroundColorDefaultProperty, value);
                OnPropertyChanged();
            }
        }

        public Color BackgroundColorSelected
        {
            get => (Color) GetValue(BackgroundColorSelectedProperty);
            set
            {
                if (BackgroundColorSelected == value)
                    return;

                SetValue(BackgroundColorSelectedProperty, value);
                OnPropertyChanged();
            }
        }

        public Color BorderColorDefault
        {
            get => (Color) GetValue(BorderColorDefaultProperty);
            set
            {
                if (BorderColorDefault == value)
                    return;

                SetValue(BorderColorDefaultProperty, value);
                OnPropertyChanged();
            }
        }

        public Color BorderColorSelected
        {
            get => (Color) GetValue(BorderColorSelectedProperty);
            set
            {
                if (BorderColorSelected == value)
                    return;

                SetValue(BorderColorSelectedProperty, value);
                OnPropertyChanged();
            }
        }

        public int BorderRadiusDefault
        {
            get => (int) GetValue(BorderRadiusDefaultProperty);
            set
            {
                if (BorderRadiusDefault == value)
                    return;

                SetValue(BorderRadiusDefaultProperty, value);
                OnPropertyChanged();
            }
        }

        public int BorderRadiusSelected
        {
            get => (int) GetValue(BorderRadiusSelectedProperty);
            set
            {
                if (BorderRadiusSelected == value)
                    return;

                SetValue(BorderRadiusSelectedProperty, value);
                OnPropertyChanged();
            }
        }

        public Thickness LabelPadding
        {
            get => (Thickness) GetValue(LabelPaddingProperty);
            set
            {
                if (LabelPadding == value)
                    return;

                SetValue(LabelPaddingProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain field, not bindable. It starts at 0 while InitializeDefaultItems sets the layer's
        /// BorderWidth to 1 directly, so the getter matches the layer only after a value is
        /// assigned here.
        /// </summary>
        public int BorderWidthDefault
        {
            get => borderWidthDefault;
            set
            {
                if (borderWidthDefault == value)
                    return;

                borderWidthDefault = value;
                OnPropertyChanged();

                if (backgroundDefault != null)
                    backgroundDefault.BorderWidth = value;
            }
        }

        public int BorderWidthSelected
        {
            get => borderWidthSelected;
            set
            {
                if (borderWidthSelected == value)
                    return;

                borderWidthSelected = value;
                OnPropertyChanged();

                if (backgroundSelected != null)
                    backgroundSelected.BorderWidth = value;
            }
        }

        /// <summary>
        /// Assigning updates HeightRequest and replaces the single row through UpdateHeights.
        /// Labels of icon type None copied the height once during initialization and keep that
        /// value.
        /// </summary>
        public double ButtonHeight
        {
            get => backgroundHeight;
            set
            {
                if (backgroundHeight == value)
                    return;

                backgroundHeight = value;
                OnPropertyChanged();
                UpdateHeights(value);
            }
        }

        /// <summary>
        /// Identifier stored for callers; this class only raises PropertyChanged for it.
        /// </summary>
        public int ButtonId
        {
            get => buttonId;
            set
            {
                if (buttonId == value)
                    return;

                buttonId = value;
                OnPropertyChanged();
            }
        }

        private int buttonId;

        public CommandEx Command
        {
            get => (CommandEx) GetValue(CommandProperty);
            set
            {
                if (Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value))
                    return;

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Message that will appear if the button is tapped while IsButtonEnabled is false.
        /// </summary>
        public string CommandDisabledText
        {
            get => commandDisabledText;
            set
            {
                if (string.Equals(commandDisabledText, value))
                    return;

                commandDisabledText = value;
                // Recomputed here as well as in UpdateButtonIsEnabledStates, so setting the text
                // while the button is already disabled enables the tap target at once, and the
                // next tap reaches CheckButtonIsEnabled.
                button.IsEnabled = IsButtonEnabled || !string.IsNullOrEmpty(value);
                OnPropertyChanged();
            }
        }

        private string commandDisabledText;

        /// <summary>
        /// The field starts at 0, and at 0 the label keeps its own font size. Only
        /// InitializeFontSizes, for the Top icon type, assigns a size during construction.
        /// </summary>
        public double FontSizeDefault
        {
            get => fontSizeDefault;
            set
            {
                if (fontSizeDefault == value)
                    return;

                fontSizeDefault = value;
                OnPropertyChanged();

                if (labelDefault != null)
                    labelDefault.FontSize = value;
            }
        }

        public double FontSizeSelected
        {
            get => fontSizeSelected;
            set
            {
                if (fontSizeSelected == value)
                    return;

                fontSizeSelected = value;
                OnPropertyChanged();

                if (labelSelected != null)
                    labelSelected.FontSize = value;
            }
        }

        public Color IconColorDefault
        {
            get => (Color) GetValue(IconColorDefaultProperty);
            set
            {
                if (IconColorDefault == value)
                    return;

                SetValue(IconColorDefaultProperty, value);
                OnPropertyChanged();
            }
        }

        public Color IconColorSelected
        {
            get => (Color) GetValue(IconColorSelectedProperty);
            set
            {
                if (IconColorSelected == value)
                    return;

                SetValue(IconColorSelectedProperty, value);
                OnPropertyChanged();
            }
        }
        
        public string IconFileName
        {
            get => (string) GetValue(IconFileNameProperty);
            set
            {
                if (string.Equals(IconFileName, value))
                    return;

                SetValue(IconFileNameProperty, value);
                OnPropertyChanged();
            }
        }

        public SkuButtonIconSize IconSize
        {
            get => (SkuButtonIconSize) GetValue(IconSizeProperty);
            set
            {
                if (IconSize == value)
                    return;

                SetValue(IconSizeProperty, value);

                SetIconSize(value);

                OnPropertyChanged();
            }
        }

        public bool IsButtonEnabled
        {
            get => (bool) GetValue(IsButtonEnabledProperty);
            set
            {
                if (IsButtonEnabled == value)
                    return;

                SetValue(IsButtonEnabledProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                
                isSelected = value;
                OnPropertyChanged();

                //If this value was set by an outside element (Not the button itself tapping) then update the states to animate button
                if (IsToggleButton)
                    UpdateDisplayState().Forget();
            }
        }

        /// <summary>
        /// Derived from ToggleType; None means a momentary button.
        /// </summary>
        public bool IsToggleButton => ToggleType != SkuButtonToggleType.None;

        /// <summary>
        /// Also raises PropertyChanged for IsToggleButton. Nothing is redrawn here; the new type
        /// decides the path of the next UpdateDisplayState.
        /// </summary>
        public SkuButtonToggleType ToggleType
        {
            get => toggleType;
            set
            {
                if (toggleType == value)
                    return;

                toggleType = value;

                OnPropertyChanged("IsToggleButton");
                OnPropertyChanged();
            }
        }

        private SkuButtonToggleType toggleType;

        public Color TextColorDefault
        {
            get => (Color) GetValue(TextColorDefaultProperty);
            set
            {
                if (TextColorDefault == value)
                    return;

                SetValue(TextColorDefaultProperty, value);
                OnPropertyChanged();
            }
        }

        public Color TextColorSelected
        {
            get => (Color) GetValue(TextColorSelectedProperty);
            set
            {
                if (TextColorSelected == value)
                    return;

                SetValue(TextColorSelectedProperty, value);
                OnPropertyChanged();
            }
        }

        public string TextDefault
        {
            get => (string) GetValue(TextDefaultProperty);
            set
            {
                if (string.Equals(TextDefault, value))
                    return;

                SetValue(TextDefaultProperty, value);
                // Renames the internal tap command using the runtime type name, for example
                // "SkuButton[OK].tapped". Only this setter does this; a binding that sets
                // TextDefaultProperty runs the change callback, which doesn't rename.
                if (button?.Command is CommandEx command)
                    command.CommandName = $"{GetType().Name}[{value}].tapped";

                OnPropertyChanged();
            }
        }

        public string TextSelected
        {
            get => (string) GetValue(TextSelectedProperty);
            set
            {
                if (string.Equals(TextSelected, value))
                    return;

                SetValue(TextSelectedProperty, value);
                OnPropertyChanged();
            }
        }

        public bool TextUppercase
        {
            get => (bool)GetValue(TextUppercaseProperty);
            set
            {
                if (TextUppercase == value) return;

                SetValue(TextUppercaseProperty, value);

                SetIsTextUppercase(value);

                OnPropertyChanged();
            }
        }

        public bool TextBold
        {
            get => (bool)GetValue(TextBoldProperty);
            set
            {
                if (TextBold == value) return;

                SetValue(TextBoldProperty, value);

                SetIsBold(value);
                    
                OnPropertyChanged();
            }
        }

        public string BackgroundImage
        {
            get => (string)GetValue(BackgroundImageProperty);
            set
            {
                if (string.Equals(BackgroundImage, value))
                    return;

                SetValue(BackgroundImageProperty, value);
                OnPropertyChanged();
            }
        }

        public Thickness IconMargin
        {
            get => (Thickness) GetValue(IconMarginProperty);
            set
            {
                if (IconMargin == value)
                    return;

                SetValue(IconMarginProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Subclass accessors. The setters only replace the field and raise PropertyChanged. The
        /// grid keeps the instance InitializeView added, so a view assigned here is not shown,
        /// although later updates are sent to it.
        /// </summary>
        protected Button BackgroundDefault
        {
            get => backgroundDefault;
            set
            {
                if (Equals(backgroundDefault, value))
                    return;

                backgroundDefault = value;
                OnPropertyChanged();
            }
        }

        protected Button BackgroundSelected
        {
            get => backgroundSelected;
            set
            {
                if (Equals(backgroundSelected, value))
                    return;

                backgroundSelected = value;
                OnPropertyChanged();
            }
        }

        protected ColorableImage IconDefault
        {
            get => iconDefault;
            set
            {
                if (Equals(iconDefault, value))
                    return;

                iconDefault = value;
                OnPropertyChanged();
            }
        }

        protected ColorableImage IconSelected
        {
            get => iconSelected;
            set
            {
                if (Equals(iconSelected, value))
                    return;

                iconSelected = value;
                OnPropertyChanged();
            }
        }
        
        protected Label LabelDefault
        {
            get => labelDefault;
            set
            {
                if (Equals(labelDefault, value))
                    return;

                labelDefault = value;
                OnPropertyChanged();
            }
        }

        protected Label LabelSelected
        {
            get => labelSelected;
            set
            {
                if (Equals(labelSelected, value))
                    return;

                labelSelected = value;
                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Builds the control in a fixed order: the single-cell grid, the layer views, the fonts,
        /// the per-type setup of each layer, the internal tap command, default colors, optional
        /// auto-sizing, and finally the grid children. Colors come after the views because their
        /// callbacks write into them.
        /// </summary>
        private void InitializeView(SkuButtonColorType colorType = SkuButtonColorType.DefaultWhite, SkuButtonIconType iconType = SkuButtonIconType.None)
        {
            this.colorType = colorType;
            this.iconType = iconType;
            // Set before InitializeDefaultItems and InitializeSelectedItems, which copy
            // ButtonHeight into labels of icon type None. The setter also creates the row, which
            // the next statement replaces with another 44-unit row.
            ButtonHeight = ButtonHeightStandard;
            Padding = 0;
            RowSpacing = 0;
            ColumnSpacing = 0;
            RowDefinitions = new RowDefinitionCollection
                                 {
                                     new RowDefinition
                                         {
                                             Height =
                                                 new GridLength(
                                                 ButtonHeightStandard)
                                         }
                                 };
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                }
            };

            backgroundDefault = new Button();        
            AutomationProperties.SetIsInAccessibleTree(backgroundDefault, false);
            iconDefault = new ColorableImage();

            backgroundSelected = new Button();
            AutomationProperties.SetIsInAccessibleTree(backgroundSelected, false);
            iconSelected = new ColorableImage();

            // AutomationId is read from the Grid at this moment, so an id assigned later is not
            // copied to the tap target.
            button = new Button {AutomationId = AutomationId};
            // This SetValue targets the Grid itself, not the inner button, so the tap target stays
            // in the accessibility tree.
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            // Labels exist for every icon type except CenterNoText. Code that runs for all types
            // null-checks them, and branches that dereference them exclude that type.
            if (this.iconType != SkuButtonIconType.CenterNoText)
            {
                labelDefault = new Label();
                labelSelected = new Label();
            }
            // InitializeFontSizes must follow label creation so that the FontSize setters reach
            // the labels.
            InitializeFontSizes();
            InitializeDefaultItems();
            InitializeSelectedItems();
            InitializeButton();

            // Any other color type keeps the Transparent defaults until the caller assigns colors.
            if (this.colorType == SkuButtonColorType.DefaultWhite || this.colorType == SkuButtonColorType.SkuColor)
                SetDefaultColorValues(this.colorType == SkuButtonColorType.DefaultWhite);

            // Auto-sizing needs labels, so CenterNoText is excluded even when autoFontSize is
            // true.
            if (this.iconType != SkuButtonIconType.CenterNoText && autoFontSize)
            {
                labelDefault.Effects.Add(new TextAutoFontSizeEffect());
                labelDefault.LineBreakMode = LineBreakMode.NoWrap;
                labelDefault.MaxLines = 1;

                labelSelected.Effects.Add(new TextAutoFontSizeEffect());
                labelSelected.LineBreakMode = LineBreakMode.NoWrap;
                labelSelected.MaxLines = 1;
            }

            // Runs last so that every view is configured before it is placed in the cell.
            SetDefaultGrid();
        }

        /// <summary>
        /// Handles every tap. The tap is dropped while an animation runs or when the enabled check
        /// fails; otherwise isSelected is flipped and UpdateDisplayState(true) runs. The field is
        /// flipped instead of IsSelected so the setter doesn't start its own UpdateDisplayState
        /// first, which would set isAnimating and make this call return without running Command.
        /// Non-toggle buttons flip the flag here too.
        /// </summary>
        private async Task UpdateIsSelectedFromButtonTap()
        {
            if (isAnimating)
            {
                await Task.Delay(0);
                return;
            }
            if (!await CheckButtonIsEnabled())
            {
                await Task.Delay(0);
                return;
            }
            //Updates state from toggling
            isSelected = !isSelected;

            //Animate the button
            await UpdateDisplayState(true);
        }

        /// <summary>
        /// Runs one transition and holds isAnimating during it, so a second call returns at once
        /// instead of overlapping the fades. The selection is snapshotted first so that a change
        /// arriving during the awaits can be detected afterwards.
        /// </summary>
        private async Task UpdateDisplayState(bool shouldExecuteCommand = false)
        {
            if (isAnimating)
                return;
            bool lastUpdatedSelectedState = IsSelected;
            isAnimating = true;

            if (IsToggleButton)
                await UpdateDisplayWithToggle(shouldExecuteCommand);
            else
                await UpdateDisplayNoToggle();

            isAnimating = false;

            // Non-toggle buttons always end on the default layer, so only toggles need to
            // reconcile a change that arrived mid-transition.
            if (IsToggleButton)
                CheckForPendingChangeToSelectedState(lastUpdatedSelectedState);
        }

        /// <summary>
        /// Example: a transition starts with IsSelected true, and during its fades a binding sets
        /// it false. The setter's UpdateDisplayState returns at the isAnimating guard, so here the
        /// snapshot true differs and the default layer is shown without animation.
        /// </summary>
        private void CheckForPendingChangeToSelectedState(bool lastUpdatedSelectedState)
        {
            //If it differs, update the display no animation
            if (lastUpdatedSelectedState == IsSelected)
                return;

            if (IsSelected)
            {
                ShowSelectedStateNoAnimation();
            }
            else
            {
                HideSelectedStateNoAnimation();
            }
        }

        /// <summary>
        /// Snaps to the selected look by opacity alone; no view is added or removed, and the tap
        /// target above stays in place.
        /// </summary>
        private void ShowSelectedStateNoAnimation()
        {
            backgroundSelected.Opacity = 1;
            iconSelected.Opacity = 1;
            if (labelSelected != null)
                labelSelected.Opacity = 1;
            backgroundDefault.Opacity = 0;
            iconDefault.Opacity = 0;
            if (labelDefault != null)
                labelDefault.Opacity = 0;
        }

        /// <summary>
        /// Starts all six fades together and waits for the slowest: backgrounds take 50 ms and
        /// icons and labels 100 ms, so about 100 ms, followed by fadeDelay.
        /// </summary>
        private async Task ShowSelectedStateWithAnimation()
        {
            var showSelectedBackgroundTask = ShowBackgroundWithAnimation(backgroundSelected);
            var showSelectedIconTask = ShowIconWithAnimation(iconSelected);
            var showSelectedLabelTask = ShowLabelWithAnimation(labelSelected);
            var hideDefaultBackgroundTask = HideBackgroundWithAnimation(backgroundDefault);
            var hideDefaultIconTask = HideIconWithAnimation(iconDefault);
            var hideDefaultLabelTask = HideLabelWithAnimation(labelDefault);
            await Task.WhenAll(showSelectedIconTask, showSelectedLabelTask, showSelectedBackgroundTask,  hideDefaultBackgroundTask, hideDefaultIconTask, hideDefaultLabelTask);
            await Task.Delay(fadeDelay);
        }

        /// <summary>
        /// Resets to 0 first so the fade always runs from fully transparent, even if the layer was
        /// partly visible.
        /// </summary>
        private async Task ShowBackgroundWithAnimation(Button background)
        {
            background.Opacity = 0;
            await background.FadeTo(1, 50, Easing.SinOut);
        }

        private async Task ShowIconWithAnimation(ColorableImage icon)
        {
            icon.Opacity = 0;
            await icon.FadeTo(1, FadeInSpeed, Easing.SinOut);
        }

        /// <summary>
        /// A missing label, as with CenterNoText, completes at once.
        /// </summary>
        private async Task ShowLabelWithAnimation(Label label)
        {
            if (label != null)
            {
                label.Opacity = 0;
                await label.FadeTo(1, FadeInSpeed, Easing.SinOut);
            }
        }

        private void HideSelectedStateNoAnimation()
        {
            iconSelected.Opacity = 0;
            if (labelSelected != null)
            {
                labelSelected.Opacity = 0;
            }
            backgroundSelected.Opacity = 0;
            iconDefault.Opacity = 1;
            if (labelDefault != null)
            {
                labelDefault.Opacity = 1;
            }
            backgroundDefault.Opacity = 1;
        }

        /// <summary>
        /// Mirror of ShowSelectedStateWithAnimation, fading the selected layer out and the default
        /// layer in; BackgroundDefault returns the same object as backgroundDefault.
        /// </summary>
        private async Task HideSelectedStateWithAnimation()
        {
            var hideSelectedIconTask = HideIconWithAnimation(iconSelected);
            var hideSelectedLabelTask = HideLabelWithAnimation(labelSelected);
            var hideSelectedBackgroundTask = HideBackgroundWithAnimation(backgroundSelected);
            var showDefaultIconTask = ShowIconWithAnimation(iconDefault);
            var showDefaultLabelTask = ShowLabelWithAnimation(labelDefault);
            var showDefaultBackgroundTask = ShowBackgroundWithAnimation(BackgroundDefault);
            await Task.WhenAll(hideSelectedIconTask, hideSelectedLabelTask, hideSelectedBackgroundTask, showDefaultIconTask, showDefaultLabelTask, showDefaultBackgroundTask);
            await Task.Delay(fadeDelay);
        }

        /// <summary>
        /// Fades from whatever opacity the view has, without a reset.
        /// </summary>
        private async Task HideBackgroundWithAnimation(Button background)
        {
            await background.FadeTo(0, FadeOutSpeed, Easing.Linear);
        }

        private async Task HideIconWithAnimation(ColorableImage icon)
        {
            await icon.FadeTo(0, FadeOutSpeed, Easing.Linear);
        }
        private async Task HideLabelWithAnimation(Label label)
        {
            if (label != null)
            {
                await label.FadeTo(0, FadeOutSpeed, Easing.Linear);
            }
        }

        /// <summary>
        /// Animates only for ToggleWithAnimation; other toggle types snap. Command runs only when a
        /// tap asked for it, after the visual change and another fadeDelay. Example with fadeDelay
        /// 50 and animation: about 100 ms of fades, 50 ms inside the show method and 50 ms here, so
        /// roughly 200 ms before Command.Execute.
        /// </summary>
        private async Task UpdateDisplayWithToggle(bool shouldExecuteCommand)
        {
            //1. Determine if we animate the button or not
            bool shouldAnimateChange = ToggleType == SkuButtonToggleType.ToggleWithAnimation;

            if(IsSelected)
            {
                //Show selected state
                if (shouldAnimateChange)
                    await ShowSelectedStateWithAnimation();
                else
                    ShowSelectedStateNoAnimation();
            }
            else
            {
                if (shouldAnimateChange)
                    await HideSelectedStateWithAnimation();
                else
                    HideSelectedStateNoAnimation();
            }

            await Task.Delay(fadeDelay);

            if (shouldExecuteCommand && Command != null)
            {
                if (IsToggleButton && OverrideCommandParamenterWithIsSelected)
                {
                    // Written through the CommandParameter setter, so the boxed bool remains the
                    // parameter after the call.
                    CommandParameter = IsSelected;
                }

                Command.Execute(CommandParameter);
            }
        }

        /// <summary>
        /// Set false to keep a caller-supplied CommandParameter on toggle buttons.
        /// </summary>
        public bool OverrideCommandParamenterWithIsSelected
        {
            get => overrideCommandParamenterWithIsSelected;
            set
            {
                if (overrideCommandParamenterWithIsSelected == value)
                    return;

                overrideCommandParamenterWithIsSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Momentary press: flash the selected layer, run Command with CommandParameter, fade back.
        /// Task.WhenAny only limits each wait to FadeTimeout; it doesn't cancel the animation,
        /// which keeps running past the cap. Command runs whether or not the show phase finished.
        /// </summary>
        private async Task UpdateDisplayNoToggle()
        {
            //Show the selected state for a moment and then show the default
            await Task.WhenAny(ShowSelectedStateWithAnimation(), Task.Delay(FadeTimeout));

            if (Command != null)
            {
                Command.Execute(CommandParameter);
            }

            await Task.WhenAny(HideSelectedStateWithAnimation(), Task.Delay(FadeTimeout));
        }

        /// <summary>
        /// Returns true when IsButtonEnabled. Otherwise, if CommandDisabledText is set, the text is
        /// logged and the alert is awaited, so tap handling waits until the dialog is dismissed;
        /// the result is false in both cases.
        /// </summary>
        private async Task<bool> CheckButtonIsEnabled()
        {
            if (IsButtonEnabled)
            {
                await Task.Delay(0);
                return true;
            }

            if (!string.IsNullOrEmpty(CommandDisabledText))
            {
                this.Log().Debug(CommandDisabledText);
                await UserDialogs.Instance.AlertAsync(CommandDisabledText, StringResources.AlertTitleError);
            }

            await Task.Delay(0);
            return false;
        }

        /// <summary>
        /// Left puts the icon before the label; any other type, which in practice is Right, puts
        /// the label first. The two are 6 units apart and the stack is centered in the cell.
        /// </summary>
        private StackLayout CreateIconLabelHorizontalStack(Image image, Label label)
        {
            StackLayout stackLayout = new StackLayout()
                                          {
                                              HorizontalOptions = LayoutOptions.Center,
                                              VerticalOptions = LayoutOptions.Center,
                                              Orientation = StackOrientation.Horizontal,
                                              Padding = 0,
                                              Spacing = 6
                                          };

            if (iconType == SkuButtonIconType.Left)
            {
                stackLayout.Children.Add(image);
                stackLayout.Children.Add(label);
            }
            else
            {
                stackLayout.Children.Add(label);
                stackLayout.Children.Add(image);
            }

            return stackLayout;
        }

        /// <summary>
        /// Top and TopLargeIcon, the types that reach this method, put the icon above the label
        /// with 8 units between them.
        /// </summary>
        private StackLayout CreateIconLabelVerticalStack(Image image, Label label)
        {
            StackLayout stackLayout = new StackLayout()
                                          {
                                              HorizontalOptions = LayoutOptions.Center,
                                              VerticalOptions = LayoutOptions.Center,
                                              Orientation = StackOrientation.Vertical,
                                              Spacing = 8,
                                              Padding = 0,
                                              Margin = 0
                                          };

            if (iconType == SkuButtonIconType.Top || iconType == SkuButtonIconType.TopLargeIcon)
            {
                stackLayout.Children.Add(image);
                stackLayout.Children.Add(label);
            }
            else
            {
                stackLayout.Children.Add(label);
                stackLayout.Children.Add(image);
            }

            return stackLayout;
        }

        #region Initializations
        /// <summary>
        /// Transparent colors keep the tap target invisible while it covers the layers.
        /// </summary>
        private void InitializeButton()
        {
            button.BackgroundColor = Color.Transparent;
            button.BorderColor = Color.Transparent;

            // Each tap runs UpdateIsSelectedFromButtonTap; the TextDefault setter later rewrites
            // this command's name.
            button.Command = new CommandEx(async () => await UpdateIsSelectedFromButtonTap(), commandName: $"{GetType().Name}.tapped");
        }

        /// <summary>
        /// Configures the default layer by icon type. InitializeSelectedItems repeats this setup
        /// for the selected layer, and the two must stay aligned or the content shifts during the
        /// cross-fade.
        /// </summary>
        private void InitializeDefaultItems()
        {
            backgroundDefault.BorderWidth = 1;
            AutomationProperties.SetIsInAccessibleTree(backgroundDefault, false);


            iconDefault.Aspect = Aspect.AspectFit;
            // IconSize still holds its default during construction, so this yields 15 here and 20
            // in the TopLargeIcon branch.
            iconDefault.HeightRequest = IconSize == SkuButtonIconSize.Default ? 15 : 25;
            AutomationProperties.SetIsInAccessibleTree(iconDefault, false);

            if (labelDefault != null)
            {
                SetLabelFontValues(labelDefault, CustomFontFamily.Bolder, CustomFontFamily.DefaultLabel);
            }

            // A vertical nudge of 2 or 0 units chosen per platform, applied to the vertically
            // centered labels below.
            int androidPadding = LegacyFunctions.OnPlatform(2, 0, 0);

            // The branches other than CenterNoText can dereference labelDefault because labels
            // exist for those types.
            if (iconType == SkuButtonIconType.None) //No icon text button 
            {
                iconDefault.IsVisible = false;
                labelDefault.HeightRequest = ButtonHeight;
                labelDefault.HorizontalTextAlignment = TextAlignment.Center;
                labelDefault.VerticalTextAlignment = TextAlignment.Center;
                labelDefault.TranslationY = androidPadding;
            }
            else if (iconType == SkuButtonIconType.Left || iconType == SkuButtonIconType.Right)
            {
                iconDefault.HorizontalOptions = LayoutOptions.Start;
                labelDefault.VerticalTextAlignment = TextAlignment.Center;
                labelDefault.TranslationY = androidPadding;
                labelDefault.HorizontalOptions = LayoutOptions.Start;
                labelDefault.HorizontalTextAlignment = TextAlignment.Start;
            }
            else if (iconType == SkuButtonIconType.Top)
            {
                iconDefault.HorizontalOptions = LayoutOptions.Center;
                labelDefault.HorizontalTextAlignment = TextAlignment.Center;
            }
            else if (iconType == SkuButtonIconType.TopLargeIcon)
            {
                // TopLargeIcon drops the border and switches the label to the italic families.
                backgroundDefault.BorderWidth = 0;
                iconDefault.HeightRequest = IconSize == SkuButtonIconSize.Default ? 20 : 28;
                iconDefault.HorizontalOptions = LayoutOptions.Center;
                SetLabelFontValues(labelDefault, CustomFontFamily.ItalicBold, CustomFontFamily.ItalicStandard);
                labelDefault.HorizontalTextAlignment = TextAlignment.Center;
                labelDefault.VerticalTextAlignment = TextAlignment.Center;
            }
            else if (iconType == SkuButtonIconType.CenterNoText)
            {
                iconDefault.HorizontalOptions = LayoutOptions.Center;
                iconDefault.VerticalOptions = LayoutOptions.Center;
                // CenterNoText only centers the icon and shifts it 2 units right; there are no
                // labels to configure.
                iconDefault.TranslationX = 2;
            }
        }

        /// <summary>
        /// Only the Top type gets a preset size, and the selected size copies the default one.
        /// </summary>
        private void InitializeFontSizes()
        {
            if (iconType == SkuButtonIconType.Top)
            {
                FontSizeDefault = FontHelper.Small;
                FontSizeSelected = FontSizeDefault;
            }
        }

        private void InitializeSelectedItems()
        {
            backgroundSelected.BorderWidth = 1;
            // The selected layer starts fully transparent so the default layer shows first.
            backgroundSelected.Opacity = 0;

            iconSelected.Aspect = Aspect.AspectFit;
            iconSelected.HeightRequest = IconSize == SkuButtonIconSize.Default ? 15 : 25;
            iconSelected.Opacity = 0;

            if (labelSelected != null)
            {
                SetLabelFontValues(labelSelected, CustomFontFamily.Bolder, CustomFontFamily.DefaultLabel);
                labelSelected.Opacity = 0;
            }

            int androidPadding = LegacyFunctions.OnPlatform(2, 0, 0);

            if (iconType == SkuButtonIconType.None)
            {
                iconSelected.IsVisible = false;
                labelSelected.HeightRequest = ButtonHeight;
                labelSelected.HorizontalTextAlignment = TextAlignment.Center;
                labelSelected.VerticalTextAlignment = TextAlignment.Center;
                labelSelected.TranslationY = androidPadding;
            }
            else if (iconType == SkuButtonIconType.Left || iconType == SkuButtonIconType.Right)
            {
                iconSelected.HorizontalOptions = LayoutOptions.Start;
                labelSelected.VerticalTextAlignment = TextAlignment.Center;
                labelSelected.TranslationY = androidPadding;
                labelSelected.HorizontalOptions = LayoutOptions.Start;
                labelSelected.HorizontalTextAlignment = TextAlignment.Start;
            }
            else if (iconType == SkuButtonIconType.Top)
            {
                iconSelected.HorizontalOptions = LayoutOptions.Center;
                labelSelected.HorizontalTextAlignment = TextAlignment.Center;
            }
            else if (iconType == SkuButtonIconType.TopLargeIcon)
            {
                backgroundSelected.BorderWidth = 0;
                iconSelected.HeightRequest = IconSize == SkuButtonIconSize.Default ? 20 : 28;
                iconSelected.HorizontalOptions = LayoutOptions.Center;
                iconSelected.VerticalOptions = LayoutOptions.Center;
                SetLabelFontValues(labelSelected, CustomFontFamily.ItalicBold, CustomFontFamily.ItalicStandard);
                labelSelected.HorizontalTextAlignment = TextAlignment.Center;
                labelSelected.VerticalTextAlignment = TextAlignment.Center;
            }
            else if (iconType == SkuButtonIconType.CenterNoText)
            {
                iconSelected.HorizontalOptions = LayoutOptions.Center;
                iconSelected.VerticalOptions = LayoutOptions.Center;
                iconSelected.TranslationX = 2;
            }
        }

        /// <summary>
        /// DefaultWhite gives a white background with primary-color icon and text, and the selected
        /// layer inverts it; SkuColor swaps the two colors. Borders use the primary color in both
        /// layers.
        /// </summary>
        private void SetDefaultColorValues(bool isDefaultWhiteButton)
        {
            BackgroundColorDefault = isDefaultWhiteButton ? ColorPalette.White : ColorPalette.PrimaryAppColor;
            BackgroundColorSelected = isDefaultWhiteButton ? ColorPalette.PrimaryAppColor : ColorPalette.White;

            BorderColorDefault = ColorPalette.PrimaryAppColor;
            BorderColorSelected = ColorPalette.PrimaryAppColor;

            IconColorDefault = isDefaultWhiteButton ? ColorPalette.PrimaryAppColor : ColorPalette.White;
            IconColorSelected = isDefaultWhiteButton ? ColorPalette.White : ColorPalette.PrimaryAppColor;

            TextColorDefault = isDefaultWhiteButton ? ColorPalette.PrimaryAppColor : ColorPalette.White;
            TextColorSelected = isDefaultWhiteButton ? ColorPalette.White : ColorPalette.PrimaryAppColor;
        }

        /// <summary>
        /// Both stacks occupy the same cell and overlap, and opacity decides which one is seen. The
        /// tap target is added last so it lies on top.
        /// </summary>
        private void SetDefaultGridForLeftRightIconAlignment()
        {
            StackLayout stackLayoutDefault = CreateIconLabelHorizontalStack(iconDefault, labelDefault);
            Children.Add(stackLayoutDefault, 0, 0);

            StackLayout stackLayoutSelected = CreateIconLabelHorizontalStack(iconSelected, labelSelected);
            Children.Add(stackLayoutSelected, 0, 0);

            Children.Add(button, 0, 0);
        }

        private void SetDefaultGridForTopBottomIconAlignment()
        {
            StackLayout stackLayoutDefault = CreateIconLabelVerticalStack(iconDefault, labelDefault);
            Children.Add(stackLayoutDefault, 0, 0);

            StackLayout stackLayoutSelected = CreateIconLabelVerticalStack(iconSelected, labelSelected);
            Children.Add(stackLayoutSelected, 0, 0);

            Children.Add(button, 0, 0);
        }

        /// <summary>
        /// Children added later draw above earlier ones, so from bottom to top the order is:
        /// default background, selected background, background image, default content, selected
        /// content, tap target.
        /// </summary>
        private void SetDefaultGrid()
        {
            Children.Add(backgroundDefault, 0, 0);
            Children.Add(backgroundSelected, 0, 0);

            // Semi-transparent (0.4) image drawn over the background colors but under the icons
            // and labels.
            var backgroundImage = new Image
            {
                Aspect = Aspect.AspectFill,
                IsOpaque = false,
                Opacity = 0.4
            };
            
            // The BindingContext is the control itself, so both bindings read its BackgroundImage
            // property.
            backgroundImage.BindingContext = this;

            backgroundImage.SetBinding(
                Image.SourceProperty,
                nameof(BackgroundImage),
                converter: new StringToImageSourceConverter(false));

            // Hidden when BackgroundImage is null, empty or whitespace.
            backgroundImage.SetBinding(
                VisualElement.IsVisibleProperty,
                nameof(BackgroundImage),
                converter: new SourceToTargetTypeConverter<string, bool>(source => !string.IsNullOrWhiteSpace(source)));

            // Added without coordinates, so it lands in row 0, column 0 like the other layers.
            Children.Add(backgroundImage);

            if (iconType == SkuButtonIconType.Left || iconType == SkuButtonIconType.Right)
            {
                SetDefaultGridForLeftRightIconAlignment();
            }
            else if (iconType == SkuButtonIconType.Top || iconType == SkuButtonIconType.TopLargeIcon)
            {
                SetDefaultGridForTopBottomIconAlignment();
            }
            else
            {
                // Covers None and CenterNoText: icon and label go straight into the cell, default
                // before selected, and the labels are absent for CenterNoText.
                Children.Add(iconDefault, 0, 0);
                if (labelDefault != null)
                {
                    Children.Add(labelDefault, 0, 0);
                }

                Children.Add(iconSelected, 0, 0);
                if (labelSelected != null)
                {
                    Children.Add(labelSelected, 0, 0);
                }

                Children.Add(button, 0, 0);
            }
        }

        /// <summary>
        /// The grays are written to the layers only. The color properties keep their values, so
        /// enabling again restores them. The inner button is disabled too, unless there is a
        /// CommandDisabledText: then it stays enabled, so a tap still shows that text.
        /// </summary>
        private void UpdateButtonIsEnabledStates(bool isEnabled)
        {
            button.IsEnabled = isEnabled || !string.IsNullOrEmpty(CommandDisabledText);
            backgroundDefault.BackgroundColor = isEnabled ? BackgroundColorDefault : ColorPalette.SkuButtonDisabledBackgroundGray;
            backgroundDefault.BorderColor = isEnabled ? BorderColorDefault : ColorPalette.SkuButtonDisabledBackgroundGray;
            backgroundSelected.BackgroundColor = isEnabled ? BackgroundColorSelected : ColorPalette.SkuButtonDisabledBackgroundGray;
            backgroundSelected.BorderColor = isEnabled ? BorderColorSelected : ColorPalette.SkuButtonDisabledBackgroundGray; 
            if (labelDefault != null)
                labelDefault.TextColor = isEnabled ? TextColorDefault : ColorPalette.SkuButtonDisabledIconTextGray;
            if (labelSelected != null)
                labelSelected.TextColor = isEnabled ? TextColorSelected : ColorPalette.SkuButtonDisabledIconTextGray;
            iconDefault.TintColor = isEnabled ? IconColorDefault : ColorPalette.SkuButtonDisabledIconTextGray;
            iconSelected.TintColor = isEnabled ? IconColorSelected : ColorPalette.SkuButtonDisabledIconTextGray;
        }

        /// <summary>
        /// Example: ButtonHeight 75 gives HeightRequest 75 and a single row of 75 units, replacing
        /// the previous row collection.
        /// </summary>
        private void UpdateHeights(double height)
        {
            HeightRequest = height;
            RowDefinitions = new RowDefinitionCollection
                                 {
                                     new RowDefinition
                                         {
                                             Height = new GridLength(height)
                                         }
                                 };
        }

        /// <summary>
        /// With the system font, boldness goes into FontAttributes and the family lookups below
        /// return CustomFontFamily.None. With custom fonts only FontFamily changes: TopLargeIcon
        /// switches between the two italic families, and every other type switches between Bolder
        /// and DefaultLabel.
        /// </summary>
        private void SetIsBold(bool isBold)
        {
            if (useSystemFont)
            {
                if (labelDefault != null)
                    labelDefault.FontAttributes = isBold ? FontAttributes.Bold : FontAttributes.None;

                if (labelSelected != null)
                    labelSelected.FontAttributes = isBold ? FontAttributes.Bold : FontAttributes.None;
            }

            if (isBold)
            {
                if (iconType == SkuButtonIconType.TopLargeIcon)
                {
                    if (labelDefault != null)
                        labelDefault.FontFamily = GetFontFamily(CustomFontFamily.ItalicBold);

                    if (labelSelected != null)
                        labelSelected.FontFamily = GetFontFamily(CustomFontFamily.ItalicBold);
                }
                else
                {
                    if (labelDefault != null)
                        labelDefault.FontFamily = GetFontFamily(CustomFontFamily.Bolder);

                    if (labelSelected != null)
                        labelSelected.FontFamily = GetFontFamily(CustomFontFamily.Bolder);
                }
            }
            else
            {
                if (iconType == SkuButtonIconType.TopLargeIcon)
                {
                    if (labelDefault != null)
                        labelDefault.FontFamily = GetFontFamily(CustomFontFamily.ItalicStandard);

                    if (labelSelected != null)
                        labelSelected.FontFamily = GetFontFamily(CustomFontFamily.ItalicStandard);
                }
                else
                {
                    if (labelDefault != null)
                        labelDefault.FontFamily = GetFontFamily(CustomFontFamily.DefaultLabel);

                    if (labelSelected != null)
                        labelSelected.FontFamily = GetFontFamily(CustomFontFamily.DefaultLabel);
                }
            }
        }

        /// <summary>
        /// TopLargeIcon icons are 20 units high for Default and 25 otherwise; all other types use
        /// 15 and 25.
        /// </summary>
        private void SetIconSize(SkuButtonIconSize iconSize)
        {
            if (iconType == SkuButtonIconType.TopLargeIcon)
            {
                if (iconDefault != null)
                    iconDefault.HeightRequest = iconSize == SkuButtonIconSize.Default ? 20 : 25;

                if (iconSelected != null)
                    iconSelected.HeightRequest = iconSize == SkuButtonIconSize.Default ? 20 : 25;
            }
            else
            {
                if (iconDefault != null)
                    iconDefault.HeightRequest = iconSize == SkuButtonIconSize.Default ? 15 : 25;

                if (iconSelected != null)
                    iconSelected.HeightRequest = iconSize == SkuButtonIconSize.Default ? 15 : 25;
            }
        }

        /// <summary>
        /// Rebuilds the label text from the stored raw strings, so turning uppercase off restores
        /// the original case; null text stays null.
        /// </summary>
        private void SetIsTextUppercase(bool isUppercase)
        {
            if (labelDefault != null)
            { 
                labelDefault.Text = isUppercase ? TextDefault?.ToUpper() : TextDefault;
            }

            if (labelSelected != null)
            {
                labelSelected.Text = isUppercase ? TextSelected?.ToUpper() : TextSelected;
            }
        }

        /// <summary>
        /// With the system font, every custom family collapses to CustomFontFamily.None.
        /// </summary>
        private string GetFontFamily(string customFont)
        {
            if (useSystemFont)
            {
                return CustomFontFamily.None;
            }
            return customFont;
        }

        /// <summary>
        /// Sets a label's initial weight from TextBold. With the system font only FontAttributes is
        /// set; otherwise only FontFamily is set, to the bold or the default family. An empty
        /// default family is first replaced by CustomFontFamily.None.
        /// </summary>
        private void SetLabelFontValues(Label label, string boldCustomFont, string defaultCustomFont = "")
        {
            if (defaultCustomFont == string.Empty)
            {
                defaultCustomFont = CustomFontFamily.None;
            }

            if (useSystemFont)
            {
                label.FontAttributes = TextBold ? FontAttributes.Bold : FontAttributes.None;
            }
            else
            {
                label.FontFamily = TextBold ? boldCustomFont : defaultCustomFont;
            }
        }
        #endregion
    }
}
