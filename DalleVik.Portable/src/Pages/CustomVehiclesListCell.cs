using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// A row of the drawer's vehicle list: the vehicle's name over its year and model.
    /// </summary>
    public class CustomVehiclesListCell : ViewCell
    {
        public CustomVehiclesListCell(VehiclesListPageModel pageModel)
        {
            var name = new Label { FontAttributes = FontAttributes.Bold, TextColor = ColorPalette.White };
            name.SetBinding(Label.TextProperty, "Name");
            var details = new Label { TextColor = ColorPalette.White };
            details.SetBinding(Label.TextProperty, new MultiBinding { Bindings = { new Binding("ModelYear"), new Binding("Model") }, StringFormat = "{0} {1}" });
            View = new StackLayout { Padding = new Thickness(20, 10), Children = { name, details } };
        }
    }
}
