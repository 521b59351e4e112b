/*
 * Builds a row of an icon and a bold name, each bound by path to whatever group object becomes its
 * binding context.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Controls.VehicleHealth
{
    /// <summary>
    /// Header of a group of gauge values: the group's name and icon.
    /// </summary>
    public class GaugesValuesGroupHeader : ContentView
    {
        public GaugesValuesGroupHeader()
        {
            var icon = new Image { HeightRequest = 20, VerticalOptions = LayoutOptions.Center };
            // A string path fails quietly, so a context without ImageSource leaves the icon blank.
            icon.SetBinding(Image.SourceProperty, "ImageSource");
            var name = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, "Name");
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 10), Children = { icon, name } };
        }
    }
}
