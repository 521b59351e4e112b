/*
 * Page model for the privacy policy page; it adds no state or behavior.
 */
using DalleVik.Portable.Pages;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class PrivacyPolicyPageModel : PageModelBase
    {
        public PrivacyPolicyPageModel()
        {            
        }
    }
}
