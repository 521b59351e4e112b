/*
 * Provides a home-page card control with four bindable values: a card image, a title, a
 * description and an icon. Each CLR setter skips an unchanged value, stores the new one through
 * its bindable property, then raises a change notification under the CLR property's name. Values
 * set by a binding go straight to the bindable property and do not pass through these setters.
 */
using System;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls { 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecentRideCard : HomePageCard {

        public ImageSource CardImage {
            get => (ImageSource) GetValue(ImageProperty);
            set {
                // Equals is object.Equals, so setting null over null is skipped; other image
                // sources are compared by their own Equals.
                if (Equals(CardImage, value)) {
                    return;
                }
                SetValue(ImageProperty, value);
                OnPropertyChanged();
            }
        }

        public readonly static BindableProperty ImageProperty = BindableProperty.Create(nameof(CardImage),
            typeof(ImageSource),
            typeof(HomePageCard),
            null);

        public string DescriptionText {
            get => (string) GetValue(DescriptionTextProperty);
            set {
                // The comparison is ordinal, so "Ride" and "ride" differ and a change in case
                // alone is still stored and announced.
                if (string.Equals(DescriptionText, value, StringComparison.Ordinal)) {
                    return;
                }
                SetValue(DescriptionTextProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default is null, so DescriptionText reads null until it is set.
        /// </summary>
        public readonly static BindableProperty DescriptionTextProperty = BindableProperty.Create(nameof(DescriptionText),
            typeof(string),
            typeof(HomePageCard),
            null);

        public string TitleText {
            get => (string) GetValue(TitleTextProperty);
            set {
                if (string.Equals(TitleText, value, StringComparison.Ordinal)) {
                    return;
                }
                SetValue(TitleTextProperty, value);
                OnPropertyChanged();
            }
        }

        public readonly static BindableProperty TitleTextProperty = BindableProperty.Create(nameof(TitleText),
            typeof(string),
            typeof(HomePageCard),
            null);

        public ImageSource Icon {
            get => (ImageSource) GetValue(IconProperty);
            set {
                if (Equals(Icon, value)) {
                    return;
                }
                SetValue(IconProperty, value);
                OnPropertyChanged();
            }
        }

        public readonly static BindableProperty IconProperty = BindableProperty.Create(nameof(Icon),
            typeof(ImageSource),
            typeof(HomePageCard),
            null);
        /// <summary>
        /// InitializeComponent loads this card's compiled XAML and must run before any element
        /// declared there is used.
        /// </summary>
        public RecentRideCard() {
            InitializeComponent();
        }
    }
}
