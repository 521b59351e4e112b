/*
 * Wraps a back button and a tinted icon from its XAML in a StackLayout, and exposes three bindable
 * properties for them. Each property's change callback copies the new value onto a named child:
 * the icon source and tint go to colorableImage, and the command goes to imageButton.
 * InitializeComponent must run in the constructor before any property value arrives, because every
 * callback dereferences those generated fields.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModelDrawerNavigationStack : StackLayout
    {
        public ModelDrawerNavigationStack()
        {
            // Creates colorableImage and imageButton, which the property-changed callbacks below
            // rely on.
            InitializeComponent();
        }

        public static readonly BindableProperty IconSourceProperty = BindableProperty.Create(
            "IconSource", 
            typeof(ColorableImageSource),
            typeof(ModelDrawerNavigationStack), null, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (ModelDrawerNavigationStack)bindable;
                var iconSource = (ColorableImageSource)newValue;
                control.colorableImage.ColorableImageSource = iconSource;
                // A null source, or one whose ImageName is null, empty or whitespace, hides the
                // image instead of showing an empty slot.
                control.colorableImage.IsVisible = !string.IsNullOrWhiteSpace(iconSource?.ImageName);
            });

        public ColorableImageSource IconSource
        {
            get { return (ColorableImageSource)GetValue(IconSourceProperty); }
            set
            {
                // Returning early avoids calling SetValue and raising a second change notification
                // for a value that is already set.
                if (Equals(IconSource, value))
                {
                    return;
                }

                SetValue(IconSourceProperty, value);
                // With no argument, CallerMemberName supplies "IconSource" as the property name in
                // this notification.
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty NavigateBackCommandProperty = BindableProperty.Create(
            "NavigateBackCommand",
            typeof(CommandEx),
            typeof(ModelDrawerNavigationStack), null, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (ModelDrawerNavigationStack)bindable;
                // Binding a new command replaces the button's command directly, so a null value
                // leaves the button with no command.
                control.imageButton.Command = (CommandEx)newValue;
            });

        public CommandEx NavigateBackCommand
        {
            get { return (CommandEx)GetValue(NavigateBackCommandProperty); }
            set
            {
                if (Equals(NavigateBackCommand, value))
                {
                    return;
                }

                SetValue(NavigateBackCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty IconColorProperty = BindableProperty.Create(
            "IconColor",
            typeof(EntityColor?),
            typeof(ModelDrawerNavigationStack), null, propertyChanged: (bindable, oldValue, newValue) =>
            {
                var control = (ModelDrawerNavigationStack)bindable;
                // A null IconColor falls back to the primary app color. Any EntityColor value is
                // mapped through the palette, so clearing the property restores the default tint.
                var color = ColorPalette.PrimaryAppColor;
                if (newValue is EntityColor iconColorType)
                {
                    color = ColorPalette.EntityColor(iconColorType);
                }
                control.colorableImage.TintColor = color;
            });
        
        public EntityColor? IconColor
        {
            get { return (EntityColor?)GetValue(IconColorProperty); }
            set
            {
                // The equality check compares the EntityColor? getter's value, so repeated
                // assignments of the same value are skipped.
                if (Equals(IconColor, value))
                {
                    return;
                }

                SetValue(IconColorProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
