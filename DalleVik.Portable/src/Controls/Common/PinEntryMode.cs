using Xamarin.Forms;

namespace DalleVik.Portable.Controls.Common
{
    /// <summary>
    /// Members have implicit values 0, 1, 2 in declaration order, so reordering or inserting
    /// members changes the stored values.
    /// </summary>
    public enum PinEntryMode
    {
        Default,
        Password,
        Text
    }
}
