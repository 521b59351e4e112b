/*
 * Toolbar item showing localized title-cased Save text, with the toolbarSave style id and priority
 * 1.
 */
using DalleVik.Portable;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class SaveToolbarItem : ToolbarItemWithVisibility
    {
        public SaveToolbarItem()
        {
            Text = StringResources.ToolbarItemSave.ToTitleCase();
            StyleId = "toolbarSave";
            Priority = 1;
        }
    }
}
