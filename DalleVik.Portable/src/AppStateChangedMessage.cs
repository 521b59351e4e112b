/*
 * Carries one flag telling whether the app is now in the foreground.
 */
namespace DalleVik.Portable
{
    public class AppStateChangedMessage
    {
        public bool IsForeground { get; set; }
    }
}
