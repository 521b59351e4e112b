using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopDrawerTitleView : Grid
    {
        /// <summary>
        /// The empty default is not copied to the title label either, so the label stays unset
        /// until a value arrives.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), // Type must be specific
            typeof(string), typeof(TopDrawerTitleView), string.Empty, BindingMode.OneWay,
            propertyChanged: TextPropertyChanged);
        /// <summary>
        /// The icon properties have no change callbacks. The Image in the XAML binds to them on
        /// this view by reference to root.
        /// </summary>
        public static readonly BindableProperty TextIconSourceProperty =
            BindableProperty.Create(nameof(TextIconSource), typeof(ImageSource), typeof(TopDrawerTitleView));
        public static readonly BindableProperty TextIconWidthProperty =
            BindableProperty.Create(nameof(TextIconWidth), typeof(double), typeof(TopDrawerTitleView), 24d);
        public static readonly BindableProperty TextIconHeightProperty =
            BindableProperty.Create(nameof(TextIconHeight), typeof(double), typeof(TopDrawerTitleView), 24d);
        public static readonly BindableProperty TextIconAspectProperty =
           BindableProperty.Create(nameof(TextIconAspect), typeof(Aspect), typeof(TopDrawerTitleView), Aspect.AspectFit);
        public static readonly BindableProperty IsTextIconVisibleProperty =
           BindableProperty.Create(nameof(IsTextIconVisible), typeof(bool), typeof(TopDrawerTitleView), false);
        public static readonly BindableProperty SubtextProperty = BindableProperty.Create(nameof(Subtext), // Type must be specific
            typeof(string), typeof(TopDrawerTitleView), string.Empty, BindingMode.OneWay,
            propertyChanged: SubtextPropertyChanged);

        /// <summary>
        /// The Black default is never pushed to the label, because no callback runs for a default
        /// value. The subtext keeps the label's own colour until this property first changes.
        /// </summary>
        public static readonly BindableProperty SubtextColorProperty = BindableProperty.Create(nameof(SubtextColor), // Type must be specific
            typeof(Color), typeof(TopDrawerTitleView), Color.Black, BindingMode.OneWay,
            propertyChanged: SubtextColorPropertyChanged);

        public static readonly BindableProperty SubtextVisibilityProperty = BindableProperty.Create(nameof(SubtextVisible), // Type must be specific
            typeof(bool), typeof(TopDrawerTitleView), null, BindingMode.OneWay,
            propertyChanged: SubtextVisibilePropertyChanged);

        public static readonly BindableProperty SubtextVisibleProperty = SubtextVisibilityProperty;
        
        public static readonly BindableProperty MoreMenuTappedCommandProperty = BindableProperty.Create(nameof(MoreMenuTappedCommand), typeof(ICommand), typeof(TopDrawerTitleView), null, BindingMode.TwoWay);

        public static readonly BindableProperty MoreMenuVisibleProperty = BindableProperty.Create(
            nameof(MoreMenuVisible),
            typeof(bool),
            typeof(TopDrawerTitleView),
            false,
            BindingMode.TwoWay,
            propertyChanged: MoreMenuVisiblePropertyChanged);
        
        /// <summary>
        /// TopDrawerTitleView Constructor
        /// </summary>
        public TopDrawerTitleView()
        {
            // This must run first, since it assigns title, sharedBy, detailsImage and
            // detailsButton, which are used below.
            InitializeComponent();
         
            // nameof on a namespace gives only its last identifier, so this builds
            // "DalleVik.Portable.Resources.IconMore.png", which must match the embedded resource
            // name in this assembly.
            detailsImage.Source = ImageSource.FromResource($"{nameof(DalleVik)}.{nameof(Portable)}.Resources.IconMore.png");
            // A property left at its default raises no change callback, so the handler is run once
            // here to apply the false default and hide the more image and button. The old value is
            // passed negated so that it differs from the new one.
            MoreMenuVisiblePropertyChanged(this, !MoreMenuVisible, MoreMenuVisible);

            // SubtextVisible reads this label flag, so the subtext stays hidden until
            // SubtextVisible or its bound property sets it to true.
            sharedBy.IsVisible = false;
        }

        /// <summary>
        /// Gets or sets the header text
        /// </summary>
        public string Text
        {
            // Text reads and writes the title label directly, so setting it from code leaves the
            // stored TextProperty value unchanged. Values from a binding reach the label through
            // TextPropertyChanged instead.
            get => title.Text;

            set
            {
                // The comparison is ordinal, so null and an empty string count as different values
                // and either one still updates the label.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                title.Text = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Gets or sets the header text icon source
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource TextIconSource
        {
            get => (ImageSource)GetValue(TextIconSourceProperty);

            set
            {
                if (Equals(TextIconSource, value))
                {
                    return;
                }

                SetValue(TextIconSourceProperty, value);
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Gets or sets the header text icon width
        /// </summary>
        public double TextIconWidth
        {
            get => (double)GetValue(TextIconWidthProperty);

            set
            {
                // This is an exact comparison, so a NaN value never equals the current one and is
                // always stored.
                if (TextIconWidth == value)
                {
                    return;
                }

                SetValue(TextIconWidthProperty, value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Gets or sets the header text icon height
        /// </summary>
        public double TextIconHeight
        {
            get => (double)GetValue(TextIconHeightProperty);

            set
            {
                if (TextIconHeight == value)
                {
                    return;
                }

                SetValue(TextIconHeightProperty, value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Gets or sets the header text icon aspect
        /// </summary>
        public Aspect TextIconAspect
        {
            get => (Aspect)GetValue(TextIconAspectProperty);

            set
            {
                if (TextIconAspect == value)
                {
                    return;
                }

                SetValue(TextIconAspectProperty, value);
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Gets or sets whether the icon is visible
        /// </summary>
        public bool IsTextIconVisible
        {
            get => (bool)GetValue(IsTextIconVisibleProperty);

            set
            {
                if (IsTextIconVisible == value)
                {
                    return;
                }

                SetValue(IsTextIconVisibleProperty, value);
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Gets or sets the subtext
        /// </summary>
        public string Subtext
        {
            // Like Text, Subtext lives only on the label, and bound values arrive through
            // SubtextPropertyChanged.
            get => sharedBy.Text;

            set
            {
                if (string.Equals(Subtext, value, StringComparison.Ordinal))
                {
                    return;
                }

                sharedBy.Text = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the subtext color
        /// </summary>
        public Color SubtextColor
        {
            get => (Color)GetValue(SubtextColorProperty);

            set
            {
                if (SubtextColor == value)
                {
                    return;
                }

                SetValue(SubtextColorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the subtext visibility
        /// </summary>
        public bool SubtextVisible
        {
            get => sharedBy.IsVisible;

            set
            {
                if (SubtextVisible == value)
                {
                    return;
                }

                sharedBy.IsVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the more menu tapped command.
        /// </summary>
        public ICommand MoreMenuTappedCommand
        {
            get => (ICommand)GetValue(MoreMenuTappedCommandProperty);

            set
            {
                if (Equals(MoreMenuTappedCommand, value))
                {
                    return;
                }

                SetValue(MoreMenuTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value to set the visibility of the more menu.
        /// </summary>
        public bool MoreMenuVisible
        {
            get => (bool)GetValue(MoreMenuVisibleProperty);

            set
            {
                if (MoreMenuVisible == value)
                {
                    return;
                }

                SetValue(MoreMenuVisibleProperty, value);
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Called when the details button is clicked.
        /// </summary>
        /// <param name="sender">Details image.</param>
        /// <param name="e">Event arguments.</param>
        private void DetailsButton_Clicked(object sender, EventArgs e)
        {
            // With no command bound the tap does nothing. CanExecute is not checked, and the
            // command always gets a null parameter.
            if (MoreMenuTappedCommand != null)
            {
                MoreMenuTappedCommand.Execute(null);
            }
        }

        /// <summary>
        /// Called when text property is changed.
        /// </summary>
        /// <param name="bindable">Bindable Object.</param>
        /// <param name="oldValue">Previous value.</param>
        /// <param name="newValue">New value.</param>
        private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TopDrawerTitleView)bindable).title.Text = newValue?.ToString();
        }

        /// <summary>
        /// Called when sub text property changed.
        /// </summary>
        /// <param name="bindable">Bindable Object.</param>
        /// <param name="oldValue">Previous value.</param>
        /// <param name="newValue">New value.</param>
        private static void SubtextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TopDrawerTitleView)bindable).sharedBy.Text = newValue?.ToString();
        }

        /// <summary>
        /// Called when sub text color property changed.
        /// </summary>
        /// <param name="bindable">Bindable Object.</param>
        /// <param name="oldValue">Previous value.</param>
        /// <param name="newValue">New value.</param>
        private static void SubtextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TopDrawerTitleView)bindable).sharedBy.TextColor = (Color)newValue;
        }

        /// <summary>
        /// Called when subtext visibility property changed
        /// </summary>
        /// <param name="bindable">Bindable Object.</param>
        /// <param name="oldValue">Previous value.</param>
        /// <param name="newValue">New value.</param>
        private static void SubtextVisibilePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((TopDrawerTitleView)bindable).sharedBy.IsVisible = (bool)newValue;
        }

        /// <summary>
        /// Called when more menu visibility property changed.
        /// </summary>
        /// <param name="bindable">Bindable Object.</param>
        /// <param name="oldValue">Previous value.</param>
        /// <param name="newValue">New value.</param>
        private static void MoreMenuVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue == newValue)
            {
                return;
            }

            var instance = (TopDrawerTitleView)bindable;
            // The transparent button lies over the image in the same grid column and takes the
            // taps, so both are shown and hidden together.
            instance.detailsImage.IsVisible = (bool)newValue;
            instance.detailsButton.IsVisible = (bool)newValue;
            Grid.SetColumnSpan(instance.title, (bool)newValue ? 1 : 2);
        }
    }
}
