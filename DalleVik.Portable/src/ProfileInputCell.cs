/*
 * Lays out one labelled profile row as a Xamarin.Forms Grid: a title with an error label under it
 * on the left, and on the right an input chosen by CellType. That input is a text entry, a switch,
 * a picker, a color grid, or a read-only label with or without a chevron. Bindable properties push
 * new values straight into whichever child view exists. Setting CellType clears the input area and
 * builds the chosen view, so members that touch TextInput, cellPicker or labelReadOnly only work
 * after the matching type is set. Text edits are checked against MaxLength, raised as
 * InputTextChanged, and also throttled into InputSettledTextChanged.
 */
using DalleVik.Portable.Models;
using System;
using System.Linq;
using Xamarin.Forms;
using System.Reactive.Linq;
using DalleVik.Portable.Controls;

namespace DalleVik.Portable
{
    public class ProfileInputCell : Grid
    {
        /// <summary>
        /// Default row height, also used as the minimum height; passing -1 as gridHeight to the
        /// constructor makes the row auto-sized instead.
        /// </summary>
        public const int ConstGridHeight = 44;
        /// <summary>
        /// A taller row height that callers can pass as gridHeight.
        /// </summary>
        public const int ConstGridHeightTall = 88;

        /// <summary>
        /// Title widths are star weights out of ConstGridLengthAuto, so the input column gets the
        /// remainder: 45 leaves 55 for the input.
        /// </summary>
        public const int ConstGridLengthTitleWide = 45;
        public const int ConstGridLengthTitle = 40;
        /// <summary>
        /// Passing exactly this value as the title width switches the title column to Auto and the
        /// input column to a single star.
        /// </summary>
        public const int ConstGridLengthAuto = 100;
        
        public static readonly BindableProperty PickerItemSourceProperty =
            BindableProperty.Create(nameof(PickerItemSource), typeof(object), typeof(ProfileInputCell), null,
                BindingMode.OneWay);

        public static readonly BindableProperty PickerSelectedItemProperty =
            BindableProperty.Create(nameof(PickerSelectedItem), typeof(object), typeof(ProfileInputCell), null,
                BindingMode.OneWay);

        /// <summary>
        /// Changing the dirty flag re-raises ShouldShowError so the error label's IsVisible binding
        /// is evaluated again.
        /// </summary>
        public static BindableProperty InputIsMarkedDirtyProperty = BindableProperty.Create("InputIsMarkedDirty",
            typeof(bool), typeof(ProfileInputCell), default(bool), BindingMode.OneWay,
            propertyChanged: (bindable, _, __) =>
                ((ProfileInputCell) bindable).OnPropertyChanged(nameof(ShouldShowError)));

        /// <summary>
        /// Registered under the name "Text". A change copies the text into labelError and notifies
        /// ShouldShowError, because visibility depends on both the text and the touched/dirty
        /// state.
        /// </summary>
        public static BindableProperty ErrorTextProperty = BindableProperty.CreateAttached("Text", typeof(string),
            typeof(ProfileInputCell), string.Empty, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var cell = (ProfileInputCell) bindable;
                cell.labelError.Text = (string) newValue;
                cell.OnPropertyChanged(nameof(ShouldShowError));
            });

        /// <summary>
        /// The callback writes labelReadOnly directly, so set this only after CellType has created
        /// the read-only label.
        /// </summary>
        public static BindableProperty ReadOnlyInputProperty = BindableProperty.CreateAttached("Text", typeof(string),
            typeof(ProfileInputCell), string.Empty, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((ProfileInputCell) bindable).labelReadOnly.Text = (string) newValue);


        /// <summary>
        /// Two-way. An outside change is written into TextInput.Text, and the entry's TextChanged
        /// handler writes accepted user edits back with SetValue. This requires CellType TextInput
        /// to have run first.
        /// </summary>
        public static BindableProperty InputProperty = BindableProperty.CreateAttached("Text", typeof(string), typeof(ProfileInputCell),
            string.Empty, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                 ((ProfileInputCell) bindable).TextInput.Text = (string) newValue);



        /// <summary>
        /// Defaults to int.MaxValue, which leaves input length unbounded. The TextChanged handler
        /// enforces whatever limit ends up on TextInput.MaxLength.
        /// </summary>
        public static BindableProperty InputMaxLengthProperty = BindableProperty.CreateAttached("MaxLength", typeof(int), typeof(ProfileInputCell),
            int.MaxValue, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((ProfileInputCell) bindable).TextInput.MaxLength = (int) newValue);


        public static BindableProperty FontAttributesProperty = BindableProperty.CreateAttached("FontAttributes", typeof(FontAttributes), typeof(ProfileInputCell),
            FontAttributes.None, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((ProfileInputCell) bindable).TextInput.FontAttributes = (FontAttributes) newValue);


        /// <summary>
        /// Drives the entry's text color; the static GetTextColor/SetTextColor accessors read and
        /// write this property, not textColorProperty.
        /// </summary>
        public static BindableProperty InputColorProperty = BindableProperty.CreateAttached("InputColor", typeof(Color), typeof(ProfileInputCell),
            null, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) => ((ProfileInputCell) bindable).TextInput.TextColor = (Color) newValue);

        /// <summary>
        /// The callback calls the Color setter, which returns at once because
        /// GetValue(ColorProperty) already holds the new value.
        /// </summary>
        private static BindableProperty colorProperty = BindableProperty.Create("Color", typeof(EntityColor?), typeof(ProfileInputCell),
            null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((ProfileInputCell) bindable).Color = (EntityColor?) newValue);

        /// <summary>
        /// The callback mirrors the value into the fontSize field. The title, entry and read-only
        /// label all bind their font size to this cell's FontSize.
        /// </summary>
        private static BindableProperty fontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(ProfileInputCell),
            FontHelper.Micro, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((ProfileInputCell) bindable).FontSize = (double) newValue);

        /// <summary>
        /// Writes the title text straight into labelTitle, the same label the Title property reads
        /// and writes.
        /// </summary>
        private static BindableProperty titleProperty =
            BindableProperty.Create("Text", typeof(string), typeof(ProfileInputCell), string.Empty,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((ProfileInputCell) bindable).labelTitle.Text = (string) newValue);

        /// <summary>
        /// Mirrors into the textColor field, which the read-only label's TextColor binding reads.
        /// </summary>
        private static BindableProperty textColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ProfileInputCell), null,
                BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((ProfileInputCell) bindable).TextColor = (Color) newValue);

        /// <summary>
        /// Writes into labelReadOnly just as ReadOnlyInputProperty does, with the same requirement
        /// that the label already exists.
        /// </summary>
        private static BindableProperty readOnlyTextProperty = BindableProperty.Create("Text",
            typeof(string), typeof(ProfileInputCell), string.Empty, BindingMode.OneWay,
            propertyChanged: (bindable, oldvalue, newValue) =>
                ((ProfileInputCell) bindable).labelReadOnly.Text = (string) newValue);


        /// <summary>
        /// Two-way so that the created switch, bound to IsToggled, can report user toggles back to
        /// the bound source.
        /// </summary>
        private static BindableProperty isToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool),
            typeof(ProfileInputCell), default(bool), BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((ProfileInputCell) bindable).IsToggled = (bool) newValue);

        /// <summary>
        /// Defaults to ReadOnly, but a change callback does not run for the default value, so no
        /// input view exists until CellType is set explicitly.
        /// </summary>
        private static BindableProperty cellTypeProperty =
            BindableProperty.Create(nameof(CellType), typeof(ProfileInputCellType), typeof(ProfileInputCell),
                ProfileInputCellType.ReadOnly,
                BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((ProfileInputCell) bindable).CellType = (ProfileInputCellType) newValue);

        /// <summary>
        /// Two-way; a change notifies ShouldShowError so an error can appear once the user has left
        /// the input.
        /// </summary>
        private static BindableProperty inputTouchedProperty = BindableProperty.Create(nameof(InputTouched),
            typeof(bool),
            typeof(ProfileInputCell),
            default(bool),
            BindingMode.TwoWay,
            propertyChanged: (bindable, _, __) =>
                ((ProfileInputCell) bindable).OnPropertyChanged(nameof(ShouldShowError)));

        /// <summary>
        /// These static Get/Set pairs follow the attached-property accessor convention. Each reads
        /// or writes the cell's value store, which runs the change callbacks above.
        /// </summary>
        public static string GetErrorText(ProfileInputCell bindable)
        {
            return (string) bindable.GetValue(ErrorTextProperty);
        }

        public static void SetErrorText(ProfileInputCell bindable, string value)
        {
            bindable.SetValue(ErrorTextProperty, value);
        }

        public static string GetInput(ProfileInputCell bindable)
        {
            return (string) bindable.GetValue(ProfileInputCell.InputProperty);
        }

        public static void SetInput(ProfileInputCell bindable, string value)
        {
            bindable.SetValue(ProfileInputCell.InputProperty, value);
        }

        public static int GetInputMaxLength(ProfileInputCell bindable)
        {
            return (int) bindable.GetValue(ProfileInputCell.InputMaxLengthProperty);
        }

        public static void SetInputMaxLength(ProfileInputCell bindable, int value)
        {
            bindable.SetValue(InputMaxLengthProperty, value);
        }

        public static FontAttributes GetFontAttributes(ProfileInputCell bindable)
        {
            return (FontAttributes) bindable.GetValue(ProfileInputCell.FontAttributesProperty);
        }

        public static void SetFontAttributes(ProfileInputCell bindable, FontAttributes value)
        {
            bindable.SetValue(ProfileInputCell.FontAttributesProperty, value);
        }

        /// <summary>
        /// Returns the entry text color held in InputColorProperty, not the TextColor property used
        /// by the read-only label.
        /// </summary>
        public static Color GetTextColor(ProfileInputCell bindable)
        {
            return (Color) bindable.GetValue(ProfileInputCell.InputColorProperty);
        }

        public static void SetTextColor(ProfileInputCell bindable, Color value)
        {
            bindable.SetValue(ProfileInputCell.InputColorProperty, value);
        }
        
        public static string GetReadOnlyInput(ProfileInputCell bindable)
        {
            return (string) bindable.GetValue(ProfileInputCell.ReadOnlyInputProperty);
        }

        public static void SetReadOnlyInput(ProfileInputCell bindable, string value)
        {
            bindable.SetValue(ProfileInputCell.ReadOnlyInputProperty, value);
        }

        /// <summary>
        /// Holds the suffix appended to the automation ids of child views; empty means the factory
        /// methods assign no id.
        /// </summary>
        private string automationSuffix = string.Empty;

        /// <summary>
        /// Updates the automation id of every child view that already exists; views created later
        /// read the suffix in their factory methods, so it can be set before or after CellType.
        /// Example: "Name" yields "txtEntryName", "switchName", "lblName" and "pickerName". Setting
        /// it to empty leaves bare prefixes on existing views.
        /// </summary>
        public string AutomationSuffix
        {
            get => automationSuffix;
            set
            {
                if (string.Equals(automationSuffix, value, StringComparison.Ordinal)) return;
                
                automationSuffix = value;
                OnPropertyChanged();
                
                if (TextInput != null)
                {
                    TextInput.AutomationId = $"txtEntry{value}";
                }

                if (cellSwitch != null)
                {
                    cellSwitch.AutomationId = $"switch{value}";
                }

                if (labelReadOnly != null)
                {
                    labelReadOnly.AutomationId = $"lbl{value}";
                }

                if (cellPicker != null)
                {
                    cellPicker.AutomationId = $"picker{value}";
                }
            }
        }

        /// <summary>
        /// Raised for each accepted entry edit whose old and new text differ, after the new text
        /// has been stored in InputProperty.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> InputTextChanged;

        /// <summary>
        /// Raised once typing has paused for 300 ms, with the text before and after that burst of
        /// edits; not raised when the two are equal.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> InputSettledTextChanged;

        /// <summary>
        /// Raised from the entry's Unfocused handler after InputTouched has been set.
        /// </summary>
        public event EventHandler<FocusEventArgs> InputUnFocused;

        /// <summary>
        /// Null until CellType TextInput builds the entry; several members check for null before
        /// using it.
        /// </summary>
        public CustomFontEntry TextInput;

        /// <summary>
        /// Created by CreateSwitch; stays null for other cell types.
        /// </summary>
        private Switch cellSwitch;

        /// <summary>
        /// Created by CreatePicker; PickerItemDisplayBindingPath only applies while this is
        /// non-null.
        /// </summary>
        private Picker cellPicker;

        private Label labelTitle;

        /// <summary>
        /// Shows the error text; its visibility is bound to ShouldShowError.
        /// </summary>
        private Label labelError;

        /// <summary>
        /// Created by CreateLabel for the read-only cell types and the default case.
        /// </summary>
        private Label labelReadOnly;

        private StackLayout titleContainer;

        private StackLayout inputContainer;

        private string placeHolder;

        private string displayBindingPath;

        /// <summary>
        /// Rx pipeline producing InputSettledTextChanged. It is replaced each time CellType is set
        /// to TextInput and disposed in the finalizer.
        /// </summary>
        private IDisposable settledTextChangedSubscription;

        private ProfileInputCellType cellType;

        private double fontSize;
        private Color textColor;
        private Keyboard keyboardType;

        /// <summary>
        /// Defaults to a 40-weight title column and a 44-unit row.
        /// </summary>
        public ProfileInputCell() : this(ConstGridLengthTitle) { }
        public ProfileInputCell(int gridLengthTitle) : this(gridLengthTitle, ConstGridHeight) { }
        
        /// <summary>
        /// A gridHeight of -1 gives an auto-sized row. The title is then top-aligned with an
        /// 11-unit vertical margin instead of being vertically centred.
        /// </summary>
        public ProfileInputCell(int gridLengthTitle, int gridHeight)
        {
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;
            MinimumHeightRequest = ConstGridHeight;
            HeightRequest = gridHeight;

            //Grid for Title and Error
            titleContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = gridHeight == -1 ? LayoutOptions.Start : LayoutOptions.Center,
                Margin = gridHeight == -1 ? new Thickness(0, 11) : default(Thickness),
                Spacing = 0
            };

            labelTitle = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = ColorPalette.Black,
                BindingContext = this,
            };

            labelTitle.SetBinding(Label.FontSizeProperty, "FontSize");

            labelError = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = FontHelper.Nano,
                TextColor = ColorPalette.Red,
                BindingContext = this
            };

            labelError.SetBinding(IsVisibleProperty, "ShouldShowError");

            titleContainer.Children.Add(labelTitle);
            titleContainer.Children.Add(labelError);

            //Grid for input
            inputContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
            };

            // Example: 40 gives 40* for the title and 60* for the input. The title takes 40% of
            // the width left after the two 15-unit gutters.
            GridLength titleWidth = new GridLength(gridLengthTitle, GridUnitType.Star);
            GridLength inputWidth = new GridLength(ConstGridLengthAuto - gridLengthTitle, GridUnitType.Star);

            // At 100 the input weight would be 0*, so the columns become Auto for the title and
            // one star for the input.
            if (gridLengthTitle == ConstGridLengthAuto)
            {
                titleWidth = new GridLength(1, GridUnitType.Auto);
                inputWidth = new GridLength(1, GridUnitType.Star);
            }

            // Single row that is either fixed at gridHeight or Auto when gridHeight is -1.
            RowDefinitions.Add(new RowDefinition { Height = gridHeight == -1 ? GridLength.Auto : new GridLength(gridHeight, GridUnitType.Absolute) });
            // Four columns: a 15-unit gutter, the title, the input, and another 15-unit gutter.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = titleWidth }); //category title width
            ColumnDefinitions.Add(new ColumnDefinition { Width = inputWidth });//input field width
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) });

            // Title and error sit in column 1 and the input in column 2; the gutters stay empty.
            Children.Add(titleContainer, 1, 0);
            Children.Add(inputContainer, 2, 0);

            // Redirects Focus() and Unfocus() calls on the cell to the text entry.
            FocusChangeRequested += ProfileInputCell_FocusChangeRequested;
        }

        /// <summary>
        /// Without an entry, e.Result is left unset. Focusing reports whether the entry accepted
        /// focus, and unfocusing always reports success.
        /// </summary>
        private void ProfileInputCell_FocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (TextInput == null) return;

            if (e.Focus)
            {
                e.Result = TextInput.Focus();
            }
            else
            {
                TextInput.Unfocus();
                e.Result = true;
            }
        }

        /// <summary>
        /// Disposes the throttled text subscription when the cell is finalized.
        /// </summary>
        ~ProfileInputCell()
        {
            settledTextChangedSubscription?.Dispose();
        }

        /// <summary>
        /// Public read-only views of the privately held bindable properties.
        /// </summary>
        public static BindableProperty ColorProperty => colorProperty;

        public static BindableProperty TextColorProperty => textColorProperty;

        public static BindableProperty FontSizeProperty => fontSizeProperty;

        public static BindableProperty TitleProperty => titleProperty;

        public static BindableProperty ReadOnlyTextProperty => readOnlyTextProperty;

        public static BindableProperty IsToggledProperty => isToggledProperty;

        public static BindableProperty CellTypeProperty => cellTypeProperty;

        public static BindableProperty InputTouchedProperty => inputTouchedProperty;

        /// <summary>
        /// Used for specifying what the type of the cell will be.
        /// </summary>
        public ProfileInputCellType CellType
        {
            get => cellType;
            set
            {
                // Removes the previous input view before building the new one. Setting a type
                // again rebuilds its view and reassigns the matching field.
                inputContainer.Children.Clear();

                switch (value)
                {
                    case ProfileInputCellType.ColorGrid:
                        // The color grid spans the input column and the right gutter, and the
                        // title is allowed to wrap.
                        Grid.SetColumnSpan(inputContainer, 2);
                        inputContainer.Children.Add(CreateColorGrid());
                        labelTitle.LineBreakMode = LineBreakMode.WordWrap;
                        break;
                    case ProfileInputCellType.Switch:
                        inputContainer.Children.Add(CreateSwitch());
                        break;

                    case ProfileInputCellType.TextInput:
                        inputContainer.Children.Add(CreateTextInput());
                        // Captures the entry's current text so the pipeline has a starting value
                        // to compare the first settled edit against.
                        var inputText = TextInput.Text;

                        // Drops the earlier pipeline so a repeated TextInput assignment does not
                        // raise settled events twice.
                        settledTextChangedSubscription?.Dispose();
                        // Throttle emits the latest text after 300 ms without edits, StartWith
                        // seeds the initial text, and Buffer(2, 1) pairs each settled value with
                        // the one before. Example: starting from "" and typing "ab" emits ("",
                        // "ab"). Typing "abc" then deleting back to "ab" within 300 ms emits
                        // ("ab", "ab"), which is suppressed. No scheduler is passed, so the
                        // callback runs on Rx's default timer scheduler rather than the UI thread.
                        settledTextChangedSubscription =
                            Observable
                                .FromEventPattern<TextChangedEventArgs>(this, nameof(InputTextChanged))
                                .Throttle(TimeSpan.FromMilliseconds(300))
                                .Select(evt => evt?.EventArgs?.NewTextValue)
                                .StartWith(inputText)
                                .Buffer(2, 1)
                                .Subscribe(newTextValues =>
                                {
                                    // A buffer with a single element gives the same old and new
                                    // text, so no event follows.
                                    string oldText = newTextValues.FirstOrDefault();
                                    string newText = newTextValues.LastOrDefault();

                                    if (oldText != newText)
                                    {
                                        InputSettledTextChanged?.Invoke(this, new TextChangedEventArgs(oldText, newText));
                                    }
                                });
                        break;
                    case ProfileInputCellType.ReadOnly:
                        inputContainer.Children.Add(CreateLabel());
                        break;

                    case ProfileInputCellType.ReadOnlyWithChevron:
                        inputContainer.Children.Add(CreateLabel());
                        inputContainer.Children.Add(CreateChevron());
                        break;
                    case ProfileInputCellType.Picker:
                        inputContainer.Children.Add(CreatePicker());
                        break;
                    default:
                        inputContainer.Children.Add(CreateLabel());
                        break;
                }

                // The new type is stored only after its view has been built.
                cellType = value;

                OnPropertyChanged();
            }
        }
        
        public EntityColor? Color
        {
            get => (EntityColor?) this.GetValue(ColorProperty);
            set
            {
                // When both values are null this returns early; otherwise the stored value's
                // Equals decides, and a null stored value against a non-null one falls through to
                // set.
                if (Color?.Equals(value) ?? value == null) return;
                this.SetValue(ColorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The picker binds its ItemsSource to this property through its BindingContext.
        /// </summary>
        public object PickerItemSource
        {
            get => this.GetValue(PickerItemSourceProperty);
            set
            {
                if (object.Equals(PickerItemSource, value)) return;
                this.SetValue(PickerItemSourceProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Takes effect only when cellPicker already exists. CreatePicker does not read this path,
        /// so set it after CellType is Picker; a null or empty path is stored but not applied.
        /// </summary>
        public string PickerItemDisplayBindingPath
        {
            get => displayBindingPath;
            set
            {
                if (string.Equals(displayBindingPath, value, StringComparison.Ordinal)) return;

                displayBindingPath = value;
                OnPropertyChanged();

                if (cellPicker != null && !string.IsNullOrEmpty(PickerItemDisplayBindingPath))
                {
                    cellPicker.ItemDisplayBinding = new Binding(value, BindingMode.Default);
                }
            }
        }

        /// <summary>
        /// The picker binds its SelectedItem to this property.
        /// </summary>
        public object PickerSelectedItem
        {
            get => this.GetValue(PickerSelectedItemProperty);
            set
            {
                if (object.Equals(PickerSelectedItem, value)) return;
                this.SetValue(PickerSelectedItemProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Used for specifying the fontsize of the Title and the input
        /// </summary>
        public double FontSize
        {
            // Backed by a plain field. The change notification drives the FontSize bindings on the
            // title, entry and read-only label.
            get => fontSize;

            set
            {
                if (fontSize == value) return;

                fontSize = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read by the read-only label's TextColor binding; the entry's color comes from
        /// InputColorProperty instead.
        /// </summary>
        public Color TextColor
        {
            get => textColor;

            set
            {
                if (textColor == value) return;

                textColor = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored in IsToggledProperty so the switch binding and outside bindings share one value.
        /// </summary>
        public bool IsToggled
        {
            get => (bool) this.GetValue(IsToggledProperty);

            set
            {
                if (IsToggled == value) return;

                this.SetValue(IsToggledProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The entry binds its Keyboard to this. A null current value matches only a null new
        /// value.
        /// </summary>
        public Keyboard KeyboardType
        {
            get => keyboardType;

            set
            {
                if (keyboardType?.Equals(value) ?? value == null) return;

                keyboardType = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Placeholder of the text input.
        /// </summary>
        public string Placeholder
        {
            // Pushed directly into an existing entry, and also reached by the entry's Placeholder
            // binding.
            get => placeHolder;

            set
            {
                if (string.Equals(placeHolder, value, StringComparison.Ordinal)) return;

                if (TextInput != null)
                {
                    TextInput.Placeholder = value;
                }

                placeHolder = value;
                OnPropertyChanged();                
            }
        }

        /// <summary>
        /// Title of the cell.
        /// </summary>
        public string Title
        {
            // Has no separate field; the text lives in labelTitle.
            get => labelTitle.Text;

            set
            {
                if (string.Equals(Title, value, StringComparison.Ordinal)) return;

                labelTitle.Text = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Becomes true when the entry or picker loses focus and gates whether an existing error is
        /// shown.
        /// </summary>
        public bool InputTouched
        {
            get => (bool)this.GetValue(InputTouchedProperty);
            set
            {
                if (InputTouched == value) return;

                this.SetValue(InputTouchedProperty, value);

                OnPropertyChanged(nameof(ShouldShowError));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Lets callers reveal errors on untouched inputs, for example when a whole form is
        /// validated at once.
        /// </summary>
        public bool InputIsMarkedDirty
        {
            get => (bool) this.GetValue(InputIsMarkedDirtyProperty);
            set
            {
                if (InputIsMarkedDirty == value) return;

                this.SetValue(InputIsMarkedDirtyProperty, value);

                OnPropertyChanged(nameof(ShouldShowError));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Example: error "Required" on an untouched, clean input gives false; after the entry
        /// loses focus it gives true. Empty or whitespace error text always gives false.
        /// </summary>
        public bool ShouldShowError => 
            !string.IsNullOrWhiteSpace(GetErrorText(this)) && (InputTouched || InputIsMarkedDirty);

        /// <summary>
        /// Reads the error label's current state, so it matches what is on screen rather than
        /// recomputing ShouldShowError.
        /// </summary>
        public bool HasError
        {
            get
            {
                if (labelError.IsVisible && !string.IsNullOrWhiteSpace(labelError.Text))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Does nothing when no entry exists, so call it after CellType is TextInput. Handlers
        /// attached here run alongside the cell's own Unfocused handler.
        /// </summary>
        public void AttachEventToInputUnfocused(EventHandler<FocusEventArgs> eventHandler)
        {
            if (TextInput != null)
            {
                TextInput.Unfocused += eventHandler;
            }
        }

        /// <summary>
        /// Throws for every cell type except TextInput, since only the entry has a MaxLength.
        /// </summary>
        public void SetInputMaxLength(int maxLength)
        {
            if (CellType == ProfileInputCellType.TextInput)
            {
                TextInput.MaxLength = maxLength;
            }
            else
                throw new InvalidOperationException("Cannot set max Length on input of type " +
                                                    Enum.GetName(typeof(ProfileInputCellType), CellType));
        }

        private ChevronImage CreateChevron()
        {
            // Right-aligned chevron with a 10-unit gap from the label before it.
            return new ChevronImage(LayoutOptions.End)
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
        }

        private ColorPickerGrid CreateColorGrid()
        {
            var colorGrid = new ColorPickerGrid
            {
                 HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Unlike the other factories, no BindingContext is set here, so the "Color" path
            // resolves against whatever binding context the grid inherits.
            colorGrid.SetBinding(ColorPickerGrid.ColorProperty, nameof(Color));

            return colorGrid;
        }

        private Switch CreateSwitch()
        {
            // An empty suffix leaves the automation id null.
            cellSwitch = new SkuSwitch
            {
                AutomationId = string.IsNullOrEmpty(AutomationSuffix) ? null : $"switch{AutomationSuffix}",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BindingContext = this
            };

            cellSwitch.BindingContext = this;

            // Switch.IsToggled binds two-way by default, so user toggles flow back into IsToggled.
            cellSwitch.SetBinding(Switch.IsToggledProperty, "IsToggled");

            return cellSwitch;
        }

        private Picker CreatePicker()
        {
            var picker = new Picker()
            {
                AutomationId = string.IsNullOrEmpty(AutomationSuffix) ? null : $"picker{AutomationSuffix}",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                BindingContext = this
            };

            picker.SetBinding(Picker.ItemsSourceProperty, nameof(PickerItemSource));
            picker.SetBinding(Picker.SelectedItemProperty, nameof(PickerSelectedItem));

            // Leaving the picker marks it touched, which can reveal a pending error.
            picker.Unfocused += (object sender, FocusEventArgs e) =>
           {
               InputTouched = true;
           };

            cellPicker = picker;

            return cellPicker;
        }

        private CustomFontEntry CreateTextInput()
        {
            TextInput = new CustomFontEntry
            {
                AutomationId = string.IsNullOrEmpty(AutomationSuffix) ? null : $"txtEntry{AutomationSuffix}",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                BindingContext = this
            };

            // On iOS the entry gets the same 11-unit vertical inset as the read-only label's
            // padding.
            if (Device.RuntimePlatform == Device.iOS)
            {
                TextInput.Margin = new Thickness(0, 11);
            }

            // Font size, placeholder and keyboard all follow this cell's properties through
            // BindingContext.
            TextInput.SetBinding(Entry.FontSizeProperty, "FontSize");
            
            TextInput.SetBinding(Entry.PlaceholderProperty, "Placeholder");
            TextInput.SetBinding(Entry.KeyboardProperty, "KeyboardType");
            

            // InputTouched is set before InputUnFocused is raised, so handlers already see the
            // updated ShouldShowError.
            TextInput.Unfocused += (sender, e) =>
            {
                InputTouched = true;
                InputUnFocused?.Invoke(this, e);
            };

            // With MaxLength 3, an edit from "abc" to "abcd" is rejected and Text is reset to
            // "abc". That reset raises TextChanged again from "abcd" to "abc", which is accepted,
            // stored and raised as InputTextChanged.
            TextInput.TextChanged += (sender, e) =>
            {
                var invokeEvent = e.OldTextValue != e.NewTextValue;
                // A null new text skips both the length check and the write-back, but is still
                // raised when it differs from the old text.
                if (e.NewTextValue != null)
                {
                    if (e.NewTextValue.Length <= TextInput.MaxLength)
                    {
                        // Writing InputProperty runs its callback, which assigns the same text
                        // back to the entry; the text is unchanged, so no further edit is
                        // processed.
                        this.SetValue(InputProperty, e.NewTextValue);
                    }
                    else
                    {
                        TextInput.Text = e.OldTextValue;
                        invokeEvent = false;
                    }
                }

                if (invokeEvent)
                {
                    InputTextChanged?.Invoke(this, e);
                }
            };

            return TextInput;
        }

        /// <summary>
        /// The label is wrapped in a StackLayout whose 11-unit vertical padding lines its text up
        /// with the entry.
        /// </summary>
        private View CreateLabel()
        {
            labelReadOnly = new Label
            {
                AutomationId = string.IsNullOrEmpty(AutomationSuffix) ? null : $"lbl{AutomationSuffix}",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                BindingContext = this
            };

            labelReadOnly.SetBinding(Label.FontSizeProperty, "FontSize");
            // Read-only text follows TextColor, while the title keeps its fixed black color.
            labelReadOnly.SetBinding(Label.TextColorProperty, "TextColor");

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 11),
                Spacing = 0,
                BindingContext = this
            };

            layout.Children.Add(labelReadOnly);
            return layout;
        }
    }
}
