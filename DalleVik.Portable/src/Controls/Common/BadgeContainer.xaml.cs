/*
 * Holds the settings for a badge shown with the content of a ContentView: which corner it uses,
 * how far it is offset, whether it is visible, and which view draws it. Each setting is a
 * Xamarin.Forms bindable property, so it can be set from XAML or a binding. Offset goes through a
 * coercion step before it is stored. The constructor only loads the compiled markup.
 */
using DalleVik.Portable.Behaviors;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Math = System.Math;
using Xamarin.CommunityToolkit.UI.Views;

namespace DalleVik.Portable.Controls.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BadgeContainer : ContentView
    {
        /// <summary>
        /// Defaults to TopRight when never set.
        /// </summary>
        public static BindableProperty PositionProperty =
            BindableProperty.Create(
                propertyName: nameof(Position),
                returnType: typeof(BadgePositionEnum),
                declaringType: typeof(BadgeContainer),
                defaultValue: BadgePositionEnum.TopRight,
                defaultBindingMode: BindingMode.OneWay);
        public BadgePositionEnum Position
        {
            get => (BadgePositionEnum)GetValue(PositionProperty);
            set
            {
                // A repeated assignment of the current value returns here, so it neither stores
                // nor raises a change notification; the other setters work the same way.
                if (Position == value)
                    return;

                SetValue(PositionProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty OffsetProperty =
            BindableProperty.Create(
                propertyName: nameof(Offset),
                returnType: typeof(double),
                declaringType: typeof(BadgeContainer),
                defaultValue: 5.0,
                defaultBindingMode: BindingMode.OneWay,
                coerceValue: CoerceOffset);
        public double Offset
        {
            get => (double)GetValue(OffsetProperty);
            set
            {
                if (Offset == value)
                    return;

                SetValue(OffsetProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty IsBadgeVisibleProperty =
            BindableProperty.Create(
                propertyName: nameof(IsBadgeVisible),
                returnType: typeof(bool),
                declaringType: typeof(BadgeContainer),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Defaults to false until a caller sets it to true.
        /// </summary>
        public bool IsBadgeVisible
        {
            get => (bool)GetValue(IsBadgeVisibleProperty);
            set
            {
                if (IsBadgeVisible == value)
                    return;

                SetValue(IsBadgeVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty BadgeViewProperty =
            BindableProperty.Create(
                propertyName: nameof(BadgeView),
                returnType: typeof(View),
                declaringType: typeof(BadgeContainer),
                defaultValue: null,
                defaultValueCreator: (_) => new CircleBadgeControl(),
                defaultBindingMode: BindingMode.OneWay);
        public View BadgeView
        {
            get => (View)GetValue(BadgeViewProperty);
            set
            {
                if (Equals(BadgeView, value))
                    return;

                SetValue(BadgeViewProperty, value);
                OnPropertyChanged();
            }
        }

        public BadgeContainer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A double becomes its magnitude: for example, -3.5 gives 3.5 and 2 stays 2. Any value of
        /// another type falls back to the 5.0 default.
        /// </summary>
        static object CoerceOffset(BindableObject bindable, object value)
        {
            if (value is double offset)
            {
                return Math.Abs(offset);
            }
            return OffsetProperty.DefaultValue;
        }
    }
}
