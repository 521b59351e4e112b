/*
 * A list page for Collection items that adds nothing of its own: the constructor hands its page
 * model and location service straight to ItemListPageBase<Collection>.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public class CollectionsListPage : ItemListPageBase<Collection>
    {
        public CollectionsListPage(CollectionsListPageModel pageModel, ILocationService locationService) : base(pageModel, locationService)
            
        {
        }
    }
}
