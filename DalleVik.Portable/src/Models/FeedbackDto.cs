/*
 * Flattens a Feedback into the plain fields the server takes.
 */
namespace DalleVik.Portable.Models
{
    /// <summary>Feedback as sent to the server: the chosen category's name and the rider's text and contact.</summary>
    public class FeedbackDto
    {
        /// <summary>
        /// feedback must not be null; a missing category or coordinate gives a null Category,
        /// Latitude or Longitude instead of throwing.
        /// </summary>
        public FeedbackDto(Feedback feedback)
        {
            AppInfo = feedback.AppInfo;
            DeviceInfo = feedback.DeviceInfo;
            Description = feedback.Description;
            Email = feedback.Email;
            Phone = feedback.Phone;
            Category = feedback.FeedbackCategory?.Name;
            Latitude = feedback.Coordinate?.Latitude;
            Longitude = feedback.Coordinate?.Longitude;
        }

        public string AppInfo { get; set; }
        public string DeviceInfo { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Category { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }
}
