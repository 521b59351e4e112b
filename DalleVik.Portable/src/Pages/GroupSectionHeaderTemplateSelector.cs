/*
 * Chooses a section header template by the runtime type of the bound section object, creating a
 * new template instance on every call.
 */
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class GroupSectionHeaderTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if(item is JoinedGroupSection)
            {
                return new GroupSectionHeaderJoinedDataTemplate();
            }
            else if(item is NearbyGroupSection) 
            {
                return new GroupSectionHeaderNearbyDataTemplate();
            }
            else if(item is RecentGroupSection)
            {
                return new GroupSectionHeaderRecentDataTemplate();
            }

            // Any other item, null included, falls through every type check and gets an empty
            // DataTemplate rather than null.
            return new DataTemplate();
        }
    }
}
