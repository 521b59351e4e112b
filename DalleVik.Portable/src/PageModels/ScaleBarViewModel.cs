/*
 * Holds the scale bar's on-screen X and Y position, the meters-per-DIP ratio measured under the
 * bar, whether it uses metric units and whether it is shown, and tells bound views when any of
 * these changes. Each setter compares the new value with the stored one, stores it, and then
 * raises PropertyChanged through OnPropertyChanged with the property's name. Assigning the same
 * value again therefore causes no refresh.
 */
using System.ComponentModel;

namespace DalleVik.Portable.PageModels
{
    public class ScaleBarViewModel : INotifyPropertyChanged
    {
        private float scaleBarPositionX;

        public float ScaleBarPositionX
        {
            get { return scaleBarPositionX; }
            set
            {
                // This is exact float equality, so any difference, however small, counts as a
                // change and notifies listeners.
                if (scaleBarPositionX == value)
                {
                    return;
                }
                scaleBarPositionX = value;
                OnPropertyChanged(nameof(ScaleBarPositionX));
            }
        }
        
        private float scaleBarPositionY;

        public float ScaleBarPositionY
        {
            get { return scaleBarPositionY; }
            set
            {
                if (scaleBarPositionY == value)
                {
                    return;
                }
                scaleBarPositionY = value;
                OnPropertyChanged(nameof(ScaleBarPositionY));
            }
        }


        private double metersPerDIPUnderScaleBar;

        public double MetersPerDIPUnderScaleBar
        {
            get { return metersPerDIPUnderScaleBar; }
            set
            {
                if (metersPerDIPUnderScaleBar == value)
                {
                    return;
                }
                metersPerDIPUnderScaleBar = value;
                OnPropertyChanged(nameof(MetersPerDIPUnderScaleBar));
            }
        }

        private bool scalebarUsesMetric;

        public bool ScalebarUsesMetric
        {
            get { return scalebarUsesMetric; }
            set
            {
                if (scalebarUsesMetric == value)
                {
                    return;
                }
                scalebarUsesMetric = value;
                OnPropertyChanged(nameof(ScalebarUsesMetric));
            }
        }

        private bool showScalebar;

        public bool ShowScalebar
        {
            get { return showScalebar; }
            set
            {
                if (showScalebar == value)
                {
                    return;
                }
                showScalebar = value;
                OnPropertyChanged(nameof(ShowScalebar));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke reads the handler once, so raising the event with no
        /// subscribers does nothing instead of throwing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
