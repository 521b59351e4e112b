/*
 * Sets up the trails layer page and chooses how each trail row is drawn. When the page appears in
 * ride-planning mode, it adds a secondary Cancel toolbar item bound to the page model's cancel
 * command. A template selector picks one of three row templates based on each trail's vehicle
 * class.
 */
using System;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
namespace DalleVik.Portable.Pages {
    public partial class TrailsLayerPage : PageBase {
        /// <summary>
        /// Holds the added Cancel item so the Contains check can tell whether it is already in the
        /// toolbar.
        /// </summary>
        ToolbarItem cancelToolbarItem;

        public TrailsLayerPage() {
            InitializeComponent();
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            var pageModel = BindingContext as TrailsLayerPageModel;
            if (pageModel != null) {
                // OnAppearing runs every time the page is shown, so the Contains check keeps a
                // second Cancel item from being added. On the first run the field is still null
                // and the item gets created.
                if (pageModel.RidePlanningMode == RidePlanningType.PlanRide &&
                    !ToolbarItems.Contains(cancelToolbarItem)) {
                    cancelToolbarItem = new ToolbarItem {
                        Text = StringResources.ToolbarItemCancel,
                        Order = ToolbarItemOrder.Secondary,
                        Command = pageModel.CancelCommand,
                    };

                    ToolbarItems.Add(cancelToolbarItem);
                }
            }
        }

    }

    public class TrailItemTemplateSelector : DataTemplateSelector {
        protected readonly DataTemplate trailItemDescriptionOnlyTemplate;
        protected readonly DataTemplate trailItemDescriptionAndIconTemplate;
        protected readonly DataTemplate trailItemTemplate;

        /// <summary>
        /// Each template is built once here, and the same instances are returned for every row.
        /// </summary>
        public TrailItemTemplateSelector() {
            trailItemDescriptionOnlyTemplate = new DataTemplate(() => {
                var trailItem = new TrailItemDescriptionOnlyTemplate();
                return trailItem;
            });
            trailItemDescriptionAndIconTemplate = new DataTemplate(() => {
                var trailItem = new TrailItemDescriptionAndIconTemplate();
                return trailItem;
            });
            trailItemTemplate = new DataTemplate(() => {
                var trailItem = new TrailItemTemplate();
                return trailItem;
            });
        }

        /// <summary>
        /// ORV trails get the description-only template, closed trails get description with icon,
        /// and any other class gets the full template.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) {
            var trail = item as Trail;
            if (trail != null) {
                if (trail.VehicleClassCode == TrailSystem.TrailSystemVehicleClass.ORV) {
                    return trailItemDescriptionOnlyTemplate;
                } else if (trail.VehicleClassCode == TrailSystem.TrailSystemVehicleClass.Closed) {
                    return trailItemDescriptionAndIconTemplate;
                } else {
                    return trailItemTemplate;
                }
            }
            // Items that are not a Trail get no template.
            return null;
        }
    }
}
