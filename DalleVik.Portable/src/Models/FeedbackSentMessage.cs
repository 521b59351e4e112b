/*
 * Carries a ShowSuccessMessage flag. The flag defaults to true when the constructor is called with
 * no argument.
 */
namespace DalleVik.Portable.Models
{
    public class FeedbackSentMessage
    {
        public FeedbackSentMessage(bool showSuccessMessage = true)
        {
            ShowSuccessMessage = showSuccessMessage;
        }

        public bool ShowSuccessMessage { get; private set; }

    }
}
