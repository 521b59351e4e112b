/*
 * Holds a feedback submission: contact details, device and app info, an optional coordinate and a
 * selectable list of categories.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace DalleVik.Portable.Models
{
    public class Feedback
    {
        public string AppInfo { get; set; }

        public ILatLon Coordinate { get; set; }

        public string Description { get; set; }

        public string DeviceInfo { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Returns the first selected category, or null when none is selected or the collection is
        /// null.
        /// </summary>
        public FeedbackCategory FeedbackCategory =>
            FeedbackCategories?.Where(f => f.IsSelected).FirstOrDefault();

        public ObservableCollection<FeedbackCategory> FeedbackCategories { get; set; }

        public string Phone { get; set; }
    }
}
