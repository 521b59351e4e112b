namespace DalleVik.Portable
{
    /// <summary>
    /// Handles messages that request the app turn off the snap to user location feature
    /// </summary>
    public class TurnOffSnapToUserLocationMessage
    {
    }
}
