using Xamarin.Forms;

namespace DalleVik.Portable.Triggers
{
    /// <summary>
    /// Shows a profile input cell's entry text in red while its value is invalid.
    /// </summary>
    public class CustomTableViewProfileInputCellInvalidTriggerAction : TriggerAction<ProfileInputCell>
    {
        protected override void Invoke(ProfileInputCell sender)
        {
            sender.SetValue(ProfileInputCell.InputColorProperty, ColorPalette.Red);
        }
    }
}
