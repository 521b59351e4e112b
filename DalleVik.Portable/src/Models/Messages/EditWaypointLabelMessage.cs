/*
 * Carries a new label value together with an original id, both set once by the constructor and
 * read-only afterwards.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class EditWaypointLabelMessage
    {
        public EditWaypointLabelMessage(string value, string originalId)
        {
            Value = value;
            OriginalId = originalId;
        }

        public string Value { get; private set; }
        public string OriginalId { get; private set; }
    }
}
