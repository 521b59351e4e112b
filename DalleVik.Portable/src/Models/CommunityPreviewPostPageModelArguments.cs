/*
 * Wraps an arbitrary parameter object for the preview post page together with a flag for whether a
 * back button is shown.
 */
namespace DalleVik.Portable.Models
{
    public class CommunityPreviewPostPageModelArguments
    {
        /// <summary>
        /// Chains to the two-argument form with ShowBackButton false.
        /// </summary>
        public CommunityPreviewPostPageModelArguments(object parameter) : this(parameter, false) { }

        public CommunityPreviewPostPageModelArguments(object parameter, bool showBackButton)
        {
            Parameter = parameter;
            ShowBackButton = showBackButton;
        }

        public object Parameter { get; private set; }
        public bool ShowBackButton { get; private set; }
    }
}
