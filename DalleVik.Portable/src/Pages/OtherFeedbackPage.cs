/*
 * Gives the feedback page its title, passed through SkuCasing.
 */
namespace DalleVik.Portable.Pages
{
    public class OtherFeedbackPage : PageBase
    {
        public OtherFeedbackPage()
        {
            Title = StringExtensions.SkuCasing(StringResources.OtherFeedbackPageTitle);
        }
    }
}
