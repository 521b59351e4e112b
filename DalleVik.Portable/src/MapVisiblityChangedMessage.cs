/*
 * Carries one IsVisible flag, false until the sender sets it.
 */
namespace DalleVik.Portable
{
    public class MapVisiblityChangedMessage
    {
        public bool IsVisible { get; set; }

        public MapVisiblityChangedMessage()
        {
        }
    }
}
