/*
 * Locks the screen to portrait while the vehicle health page is visible and picks a row template
 * for each item in a gauge list. The page publishes its lock and unlock messages through the
 * injected event hub. The selector gives tire-pressure gauges their own view, other gauges a
 * default view and groupings a header.
 */
using DalleVik.Portable.Common;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.Gauge;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdditionalVehicleHealthPage : PageBase
    {
        readonly IEventHub eventHub;

        public AdditionalVehicleHealthPage(IEventHub eventHub)
        {
            InitializeComponent();
            this.eventHub = eventHub;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The portrait lock is published on every appearance and released in OnDisappearing,
            // so each lock is paired with an unlock when the page goes away.
            eventHub.Publish(new LockOrientationMessage(DisplayOrientation.Portrait));
        }

        protected override void OnDisappearing()
        {
            // This tag fires on every disappearance, whatever caused it, and is recorded as a
            // back-button tap before the base handler and the unlock run.
            App.Localytics.TagEvent(AnalyticsEventTags.VehicleHealth.TapBackButton);
            base.OnDisappearing();
            eventHub.Publish(new UnlockOrientationMessage());
        }
    }

    public class GaugeValuesDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate VehicleInfoTextView { get; set; } = new DataTemplate(typeof(Controls.VehicleHealth.GaugesValuesDefaultControl));
        public DataTemplate VehicleInfoTirePressureTextView { get; set; } = new DataTemplate(typeof(Controls.VehicleHealth.TirePressureGaugesValuesControl));
        public DataTemplate GaugeValuesGroupingHeader { get; set; } = new DataTemplate(typeof(Controls.VehicleHealth.GaugesValuesGroupHeader));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Gauge values are checked first, so an item is matched against IGaugeValues before
            // the grouping test.
            if (item is IGaugeValues gaugeValue)
            {
                // Only the TirePressure gauge type gets the tire-pressure view; every other gauge
                // type falls through to the default text view.
                if (gaugeValue.GaugeType == Models.Gauge.GaugeType.TirePressure)
                {
                    return this.VehicleInfoTirePressureTextView;
                }

                return this.VehicleInfoTextView;
            }

            if (item is GaugeValuesGrouping)
            {
                return this.GaugeValuesGroupingHeader;
            }

            // Items that are neither gauge values nor groupings get no template.
            return null;
        }
    }
}
