using DalleVik.Portable;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class EditToolbarItem : ToolbarItemWithVisibility
    {
        /// <summary>
        /// Creates an instance of the edit toolbar item shown in the toolbar
        /// </summary>
        /// <param name="shouldShowIcon">Whether or not to show the icon version of the edit button</param>
        public EditToolbarItem(bool shouldShowIcon)
        {
            // With the icon the text is emptied so only the pencil shows. Without it the
            // title-cased word shows and the icon is cleared.
            Text = shouldShowIcon ? string.Empty : StringResources.ToolbarItemEdit.ToTitleCase();
            IconImageSource = shouldShowIcon ? ImageSource.FromFile(@"IconToolbarPencil.png") : ImageSource.FromFile(string.Empty);
            Priority = 1;
            AutomationId = "btnEdit";
        }

        /// <summary>
        /// Same result as EditToolbarItem(true): pencil icon, no text, priority 1.
        /// </summary>
        public EditToolbarItem()
        {
            Text = string.Empty;
            IconImageSource = ImageSource.FromFile(@"IconToolbarPencil.png");
            Priority = 1;
            AutomationId = "btnEdit";
        }
    }
}
