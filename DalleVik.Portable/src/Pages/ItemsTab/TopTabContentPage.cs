/*
 * Page base class that adds no behaviour and hands its page model to PageBase.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages.ItemsTab
{
    public class TopTabContentPage : PageBase
    {
        /// <summary>
        /// Protected, so only subclasses can create it.
        /// </summary>
        protected TopTabContentPage(PageModelBase pageModel) : base(pageModel)
        {
            
        }
    }
}
