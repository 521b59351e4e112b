/*
 * Back button for the toolbar. Its constructors choose between a chevron icon and localized
 * title-cased text. The default shows text only, and passing showChevron alone shows exactly one
 * of the two.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class BackToolbarItem : ToolbarItemWithVisibility
    {
        public BackToolbarItem()
            : this(false, true)
        {
        }

        /// <summary>
        /// With true the button shows only the icon, and with false it shows only the text.
        /// </summary>
        public BackToolbarItem(bool showChevron)
            : this(showChevron, !showChevron)
        {
        }

        public BackToolbarItem(bool showChevron, bool showText)
        {
            if (showChevron)
            {
                IconImageSource = ImageSource.FromFile("IconToolbarBack.png");
            }
            else
            {
                IconImageSource = ImageSource.FromFile(string.Empty);
            }

            if (showText)
            {
                Text = StringResources.ToolbarItemBack.ToTitleCase();
            }
            else
            {
                Text = string.Empty;
            }

            // Priority is set whichever content was chosen.
            Priority = 0;
        }
    }
}
