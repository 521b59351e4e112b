/*
 * Toolbar item that ends an edit. It shows either the back chevron icon with priority 0, or
 * localized Done text with priority 1. Both forms share the toolbarDone style id.
 */
using DalleVik.Portable;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class DoneToolbarItem : ToolbarItemWithVisibility
    {
        public DoneToolbarItem()
            : this(false)
        {
        }

        /// <summary>
        /// The chevron form sets no Text, so it shows the icon alone.
        /// </summary>
        public DoneToolbarItem(bool showChevron)
        {
            if (showChevron)
            {
                IconImageSource = ImageSource.FromFile("IconToolbarBack.png");
                Priority = 0;
            }
            else
            {
                Text = StringResources.ToolbarItemDone.ToTitleCase();
                Priority = 1;
            }
            StyleId = "toolbarDone";
        }
    }
}
