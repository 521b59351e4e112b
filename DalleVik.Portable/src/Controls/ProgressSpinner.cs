/*
 * Holds a spinner's color, percent, radius and thickness as properties that raise PropertyChanged
 * only when a new value differs from the stored one. Setting Radius also sizes the view to the
 * circle's diameter.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls {
    public class ProgressSpinner : ContentView {
        private float percent;
        private Color color;
        private double radius;
        private double thickness;

        public ProgressSpinner() {
            // The content starts as an empty StackLayout, so the view has no child elements of its
            // own.
            Content = new StackLayout();
        }

        public Color Color {
            set {
                if (color == value) {
                    return;
                }
                color = value;
                OnPropertyChanged(nameof(Color));
            }
            get => color;
        }

        public float Percent {
            set {
                // Exact float comparison, so any change in percent, however small, raises a
                // notification.
                if (percent == value) {
                    return;
                }
                percent = value;
                OnPropertyChanged(nameof(Percent));
            }
            get => percent;
        }

        public double Radius {
            set {
                if (radius == value) {
                    return;
                }

                radius = value;
                OnPropertyChanged(nameof(Radius));
                // Both size requests are the diameter, e.g. Radius 20 requests a 40 by 40 view.
                HeightRequest = radius * 2;
                WidthRequest = radius * 2;
            }
            get => radius;
        }

        public double Thickness {
            set {
                if (thickness == value) {
                    return;
                }

                thickness = value;
                OnPropertyChanged(nameof(Thickness));
            }
            get => thickness;
        }
    }
}
