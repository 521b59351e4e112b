/*
 * Picks a Xamarin.Forms data template for each tools-menu item by which plugin interface it
 * implements, else the plain template.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class ToolsMenuItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ToolMenuItemTemplate { get; set; }
        public DataTemplate ToolMenuItemDetailTemplate { get; set; }
        public DataTemplate ToolMenuItemWithSideOptionTemplate { get; set; }
        public DataTemplate ToolMenuItemWithBottomOptionTemplate { get; set; }
        public DataTemplate ToolMenuItemWithSubDescriptionTemplate { get; set; }

        /// <summary>
        /// The first matching test wins, so an item implementing several interfaces gets the
        /// earliest template; reordering changes its layout.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Only the double type argument matches; items with other type arguments fall through
            // to the later tests.
            if (item is IMapPluginWithDetailOption<double>)
            {
                return ToolMenuItemDetailTemplate;
            }

            if (item is IMapPluginWithSideOptionAndAction)
            {
                return ToolMenuItemWithSideOptionTemplate;
            }

            if (item is IMapPluginWithDetailOptionAndAction)
            {
                return ToolMenuItemWithBottomOptionTemplate;
            }

            if (item is IMapPluginWithSubDescription)
            {
                return ToolMenuItemWithSubDescriptionTemplate;
            }

            // Null items land here too, since an is test on null is false.
            return ToolMenuItemTemplate;
        }
    }
}
