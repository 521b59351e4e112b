/*
 * Message whose title defaults to a localized objectionable-content title and whose body starts
 * null.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class ObjectionableContentFoundMessage
    {
        public string Title { get; set; } = StringResources.ObjectionableContentTitle;
        public string Body { get; set; }

        public ObjectionableContentFoundMessage()
        {
        }
    }
}
