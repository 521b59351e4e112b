/*
 * Page model for the terms and conditions page; it adds no state or behavior.
 */
using Xamarin.Forms;
using DalleVik.Portable.Pages;


namespace DalleVik.Portable.PageModels
{
    public class TermsAndConditionsPageModel : PageModelBase
    {
        public TermsAndConditionsPageModel()
        {        
        }
    }
}
