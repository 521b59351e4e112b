/*
 * Icon-only multi-select toolbar item: it has empty text, the select icon, priority 1 and the
 * btnMultiSelect automation id.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class CheckBoxToolbarItem : ToolbarItemWithVisibility
    {
        public CheckBoxToolbarItem()
        {
            Text = string.Empty;
            IconImageSource = ImageSource.FromFile(@"IconSelect.png");
            Priority = 1;
            AutomationId = "btnMultiSelect";
        }
    }
}
