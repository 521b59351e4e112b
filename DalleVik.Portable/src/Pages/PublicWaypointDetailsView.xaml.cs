/*
 * Builds the expanded detail panel for a public waypoint. It binds the panel to the drawer view
 * model and hides the image and description elements when the waypoint has no image file or no
 * description text.
 */
using System;
using System.Text;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class PublicWaypointDetailsView : StackLayout
    {
        private PublicWaypointDrawerViewModel viewModel;
 
        public PublicWaypointDetailsView(PublicWaypointDrawerViewModel viewModel)
        {
            InitializeComponent();

            // One instance serves as both the binding source and the stored field, so the
            // visibility checks below read the same waypoint the bindings show.
            BindingContext = this.viewModel = viewModel;

            separator.BackgroundColor = ColorPalette.BottomDrawerSeparator;
            // Whitespace-only names count as missing.
            waypointImage.IsVisible = !string.IsNullOrWhiteSpace(this.viewModel.Waypoint.ImageFile);
            waypointDescription.IsVisible = !string.IsNullOrWhiteSpace(this.viewModel.Waypoint.Description);

            var converter = new StringToImageSourceConverter(false);

            // The fixed marker icon comes from the converter rather than a binding.
            positionImage.Source = (ImageSource)converter.Convert("Waypoint.png", null, null, null)!;
        }
    }
}
