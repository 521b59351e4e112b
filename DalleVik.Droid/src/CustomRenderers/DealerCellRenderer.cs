/*
 * Registers the default view cell renderer for the garage dealer cell, so that cell is drawn with
 * no Android-specific changes.
 */
using Android.Widget;
using DalleVik.Droid.CustomRenderers;
using DalleVik.Portable;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DalleVik.Portable.Pages.GarageHomePage.GarageVehicleDealerViewCell), typeof(DealerCellRenderer))]

namespace DalleVik.Droid.CustomRenderers
{
    public class DealerCellRenderer : ViewCellRenderer
    {
        public DealerCellRenderer()
        {

        }
    }
}
