/*
 * Shows, in a drawer, the point of interest passed as the navigation parameter, and raises change
 * notification when it is replaced so bindings refresh.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    public class PointOfInterestDrawerViewModel : DrawerViewModel
    {
        public PointOfInterestDrawerViewModel()
        {
        }

        private PointOfInterest pointOfInterest;
        public PointOfInterest PointOfInterest
        {
            get { return this.pointOfInterest; }
            set
            {
                // Skips the notification when the same instance is assigned again.
                if (this.pointOfInterest == value) return;

                this.pointOfInterest = value;
                base.RaisePropertyChanged("PointOfInterest");
            }
        }

        public override async Task OnNavigatedTo(object parameter)
        {
            // The cast throws if the parameter is another type; a null parameter clears the
            // property.
            this.PointOfInterest = (PointOfInterest)parameter;

            await Task.Delay(0);
        }
    }
}
