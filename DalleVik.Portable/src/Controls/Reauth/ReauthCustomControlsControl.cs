using DalleVik.Portable.Models.Reauth;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls.Reauth
{
    /// <summary>
    /// Shows the re-sign-in page's custom control named by ContentType: the owner controls for
    /// OwnerControls, nothing otherwise.
    /// </summary>
    public class ReauthCustomControlsControl : ContentView
    {
        public static readonly BindableProperty ContentTypeProperty =
            BindableProperty.Create(nameof(ContentType), typeof(object), typeof(ReauthCustomControlsControl), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ReauthCustomControlsControl)bindable).Content =
                    newValue is ReauthCustomControlTypes type && type == ReauthCustomControlTypes.OwnerControls ? new ReauthOwnerControlsControl() : null);

        public object ContentType
        {
            get => GetValue(ContentTypeProperty);
            set => SetValue(ContentTypeProperty, value);
        }
    }
}
