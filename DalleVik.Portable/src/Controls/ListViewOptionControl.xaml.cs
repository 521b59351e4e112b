/*
 * A list-row view whose bindable properties for a title, optional extra text, a detail, an icon, a
 * tap command with parameter and an enabled state are each copied into named child elements of the
 * XAML layout. The child elements exist only after InitializeComponent runs in the constructor,
 * and every change callback reaches into them. Title, AdditionalDetails and
 * DisplayAdditionalDetails share UpdateText, so a change to any one of them redraws the title and
 * the extra-details label together. Command and CommandParameter are forwarded to TapRecognizer,
 * so a tap on the row runs the bound command.
 */
using System;
using System.Windows.Input;
using DalleVik.Portable;
using DalleVik.Portable.Models;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewOptionControl : ContentView
    {
        /// <summary>
        /// Every property is declared TwoWay by default. Its propertyChanged callback is the only
        /// path by which a new value reaches the visual tree, because bindings call SetValue
        /// directly and skip the CLR wrappers below.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ListViewOptionControl), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((ListViewOptionControl) bindable).UpdateText());

        public static readonly BindableProperty AdditionalDetailsProperty = BindableProperty.Create(nameof(AdditionalDetails), typeof(string), typeof(ListViewOptionControl), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((ListViewOptionControl) bindable).UpdateText());

        /// <summary>
        /// Defaults to false, which means the additional-details label stays hidden once UpdateText
        /// runs, whatever AdditionalDetails holds.
        /// </summary>
        public static readonly BindableProperty DisplayAdditionalDetailsProperty = BindableProperty.Create(nameof(DisplayAdditionalDetails), typeof(bool), typeof(ListViewOptionControl), false,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((ListViewOptionControl) bindable).UpdateText());

        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(ListViewOptionControl), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((ListViewOptionControl) bindable).UpdateDetail());

        /// <summary>
        /// The default image name is only pushed to ControlIcon when Icon changes, because
        /// Xamarin.Forms does not invoke propertyChanged for a property's default value.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(ListViewOptionControl), "Chevron.png",
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((ListViewOptionControl) bindable).UpdateIcon());

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ListViewOptionControl), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((ListViewOptionControl) bindable).UpdateCommandParameter());

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ListViewOptionControl), null,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((ListViewOptionControl) bindable).UpdateCommand());

        /// <summary>
        /// Declared with the same name as VisualElement.IsEnabled, so this property hides the
        /// inherited one when accessed through this type, and it drives only the fade in
        /// UpdateIsEnabled.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(ListViewOptionControl), true,
            BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => ((ListViewOptionControl) bindable).UpdateIsEnabled());

        public string Title
        {
            get => (string) GetValue(TitleProperty);
            set
            {
                // Ordinal comparison means values that differ only in case or culture are still
                // treated as changes. An equal value returns before either SetValue or the
                // explicit notification runs.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                    return;

                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }
        public string AdditionalDetails
        {
            get => (string) GetValue(AdditionalDetailsProperty);
            set
            {
                if (string.Equals(AdditionalDetails, value, StringComparison.Ordinal))
                    return;

                SetValue(AdditionalDetailsProperty, value);
                OnPropertyChanged(nameof(AdditionalDetails));
            }
        }

        public bool DisplayAdditionalDetails
        {
            get => (bool) GetValue(DisplayAdditionalDetailsProperty);
            set
            {
                if (DisplayAdditionalDetails == value)
                    return;

                SetValue(DisplayAdditionalDetailsProperty, value);
                OnPropertyChanged(nameof(DisplayAdditionalDetails));
            }
        }
        
        public string Detail
        {
            get => (string) GetValue(DetailProperty);
            set
            {
                if (string.Equals(Detail, value, StringComparison.Ordinal))
                    return;

                SetValue(DetailProperty, value);
                OnPropertyChanged(nameof(Detail));
            }
        }

        public string Icon
        {
            get => (string) GetValue(IconProperty);
            set
            {
                if (string.Equals(Icon, value, StringComparison.Ordinal))
                    return;

                SetValue(IconProperty, value);
                OnPropertyChanged(nameof(Icon));
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                // object.Equals is used here because the parameter can be any type. It treats two
                // nulls as equal and otherwise defers to the value's own Equals.
                if (Equals(CommandParameter, value))
                    return;

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set
            {
                if (Equals(Command, value))
                    return;

                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }
        
        public bool IsEnabled
        {
            get => (bool) GetValue(IsEnabledProperty);
            set
            {
                if (IsEnabled == value)
                    return;

                SetValue(IsEnabledProperty, value);
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public ListViewOptionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The title and the label are refreshed together so they cannot drift apart. For example,
        /// with DisplayAdditionalDetails false and AdditionalDetails "x", the label's text is
        /// cleared to null and the label is hidden; switching the flag to true restores "x" and
        /// shows it.
        /// </summary>
        void UpdateText()
        {
            ControlTitle.Text = Title;
            ControlAdditionalDetails.Text = DisplayAdditionalDetails ? AdditionalDetails : null;
            ControlAdditionalDetails.IsVisible = DisplayAdditionalDetails;
        }

        void UpdateDetail()
        {
            ControlDetails.Text = Detail;
        }

        void UpdateIcon()
        {
            // HeightRequest -1 clears any explicit height, so the image is measured again for the
            // new source instead of keeping the previous size.
            ControlIcon.ColorableImageSource = Icon;
            ControlIcon.HeightRequest = -1;
        }

        void UpdateCommandParameter()
        {
            TapRecognizer.CommandParameter = CommandParameter;
        }

        void UpdateCommand()
        {
            TapRecognizer.Command = Command;
        }

        void UpdateIsEnabled()
        {
            // Enabled gives full opacity and disabled gives half. The change is animated over 250
            // ms, and a new call made mid-fade starts from the opacity the container currently
            // has.
            var opacity = IsEnabled ? 1 : 0.5;
            OuterContainer.FadeTo(opacity, 250, Easing.CubicInOut);
        }
    }
}
