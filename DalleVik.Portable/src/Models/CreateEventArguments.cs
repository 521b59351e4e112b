/*
 * Holds the event being created or edited plus two flags: whether this is an edit and whether its
 * cover image was replaced.
 */
namespace DalleVik.Portable.Models
{
    public class CreateEventArguments
    {
        public CreateEventArguments() { }
        /// <summary>
        /// CoverImgUpdated defaults to false, and every property stays publicly settable after
        /// construction.
        /// </summary>
        public CreateEventArguments(Event eventModel, bool isEditing, bool coverImgUpdated = false)
        {
            Event = eventModel;
            IsEditing = isEditing;
            CoverImgUpdated = coverImgUpdated;
        }

        public Event Event { get; set; }

        public bool IsEditing { get; set; }

        public bool CoverImgUpdated { get; set; }
    }
}
