/*
 * Toolbar item showing localized title-cased Cancel text, with the toolbarCancel style id and
 * priority 0.
 */
using DalleVik.Portable;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class CancelToolbarItem : ToolbarItemWithVisibility
    {
        public CancelToolbarItem()
        {
            Text = StringResources.ToolbarItemCancel.ToTitleCase();
            StyleId = "toolbarCancel";
            Priority = 0;
        }
    }
}
