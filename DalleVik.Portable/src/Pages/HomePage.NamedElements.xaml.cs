/*
 * Adds four private fields to the partial HomePage class, referencing a SkiaSharp canvas view, an
 * ignition security button, a gauges view and an SVG image.
 */
using System.Linq.Expressions;
using System.Reactive.Linq;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Essentials;

namespace DalleVik.Portable.Pages
{
    public partial class HomePage : TabPageBase
    {
        private SkiaSharp.Views.Forms.SKCanvasView SkiaArc;
        private Controls.Buttons.IgnitionSecurityButton HomeIgSecOnOffButton;
        private Controls.GaugesView gauges;
        private FFImageLoading.Svg.Forms.SvgCachedImage VehicleImage;
    }
}
