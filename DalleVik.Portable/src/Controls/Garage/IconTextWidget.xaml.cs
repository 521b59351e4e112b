/*
 * A reusable content view that holds a tap command, its parameter, an icon source, an icon tint, a
 * text and a text color as bindable properties, so that bindings and the compiled XAML layout
 * loaded in the constructor can read them. Each property's CLR setter skips equal values before
 * calling SetValue and then raises PropertyChanged for its own name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Controls.Garage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconTextWidget : ContentView
    {
        /// <summary>
        /// No default value is given, so the command stays null until a caller sets it.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(IconTextWidget));
        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set
            {
                // Bindings and XAML attributes call SetValue directly, so this equality guard only
                // applies when the setter is used from code.
                if (Equals(TappedCommand, value))
                    return;

                SetValue(TappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty TappedCommandParameterProperty = BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(IconTextWidget));
        public object TappedCommandParameter
        {
            get => GetValue(TappedCommandParameterProperty);
            set
            {
                if (Equals(TappedCommandParameter, value))
                    return;

                SetValue(TappedCommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default is borrowed from Image.SourceProperty, so an unset icon starts from the same
        /// value as a plain Image.
        /// </summary>
        public static readonly BindableProperty IconSourceProperty = BindableProperty.Create(nameof(IconSource), typeof(ColorableImageSource), typeof(IconTextWidget), Image.SourceProperty.DefaultValue);
        public ColorableImageSource IconSource
        {
            get => (ColorableImageSource)GetValue(IconSourceProperty);
            set
            {
                if (Equals(IconSource, value))
                    return;

                SetValue(IconSourceProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default is taken from ColorableImage.TintColorProperty, so an unset tint matches
        /// that control's own default.
        /// </summary>
        public static readonly BindableProperty IconTintProperty = BindableProperty.Create(nameof(IconTint), typeof(Color), typeof(IconTextWidget), ColorableImage.TintColorProperty.DefaultValue);
        /// <summary>
        /// The converter lets XAML attribute strings such as "Red" or "#FF0000" become a Color.
        /// </summary>
        [TypeConverter(typeof(ColorTypeConverter))]
        public Color IconTint
        {
            get => (Color)GetValue(IconTintProperty);
            set
            {
                if (IconTint == value)
                    return;

                SetValue(IconTintProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default is taken from Label.TextProperty, so an unset Text matches a plain Label.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(IconTextWidget), Label.TextProperty.DefaultValue);
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                // The ordinal comparison is case-sensitive, so changing "Abc" to "abc" counts as a
                // change, while null against null counts as equal.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(IconTextWidget), Label.TextColorProperty.DefaultValue);
        [TypeConverter(typeof(ColorTypeConverter))]
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set
            {
                if (TextColor == value)
                    return;

                SetValue(TextColorProperty, value);
                OnPropertyChanged();
            }
        }

        public IconTextWidget()
        {
            // Builds the child elements declared in the XAML.
            InitializeComponent();
        }
    }
}
