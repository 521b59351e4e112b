using Xamarin.Forms;

namespace DalleVik.Portable.Triggers
{
    /// <summary>
    /// Restores the default entry text colour of a profile input cell once its value is valid.
    /// </summary>
    public class CustomTableViewProfileInputCellValidTriggerAction : TriggerAction<ProfileInputCell>
    {
        protected override void Invoke(ProfileInputCell sender)
        {
            sender.SetValue(ProfileInputCell.InputColorProperty, Color.Default);
        }
    }
}
