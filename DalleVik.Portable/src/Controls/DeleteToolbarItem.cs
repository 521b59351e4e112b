/*
 * Toolbar item showing localized title-cased Delete text, with the toolbarDelete style id and
 * priority 0.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class DeleteToolbarItem : ToolbarItemWithVisibility
    {
        public DeleteToolbarItem()
        {
            Text = StringResources.DeleteText.ToTitleCase();
            StyleId = "toolbarDelete";
            Priority = 0;
        }
    }
}
