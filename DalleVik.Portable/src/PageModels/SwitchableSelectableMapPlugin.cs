/*
 * Adds an on/off switch to a selectable map plugin, with the switch backed entirely by the
 * selectable overlay's visibility. Reading SwitchOn reads the overlay, and writing it changes the
 * overlay. Visibility changes from any source reach the base hook, which also raises
 * SwitchOnChanged. IsInitialSwitchStateSet is a separate notifying flag that this class never
 * reads itself.
 */
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;

using System;

namespace DalleVik.Portable.PageModels
{
    public abstract class SwitchableSelectableMapPlugin<T> : SelectableMapPlugin<T>, IMapPluginWithSwitch
        where T : ModelBase
    {
        /// <summary>
        /// Raised from the overlay visibility hook rather than from the SwitchOn setter, so it also
        /// fires when visibility changes by other routes.
        /// </summary>
        public event SwitchChangedEventHandler SwitchOnChanged;

        public SwitchableSelectableMapPlugin(
            Common.Events.IEventHub eventHub,
            Func<Storage.IRepository<T>> repositoryGetter,
            Services.IRidePlanningService ridePlanningService,
            Extensions.IThreadInvocationHelper threadHelper)
                : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
        }

        public bool SwitchOn
        {
            get => this.SelectableOverlay.IsVisible;
            set
            {
                // Setting the current value returns early, so the overlay is not touched and no
                // notification is raised.
                if (this.SwitchOn == value) return;

                this.SelectableOverlay.IsVisible = value;

                this.RaisePropertyChanged();
            }
        }

        bool isInitialSwitchStateSet;
        public bool IsInitialSwitchStateSet
        {
            get => this.isInitialSwitchStateSet;
            set
            {
                if (this.isInitialSwitchStateSet == value)
                {
                    return;
                }

                this.isInitialSwitchStateSet = value;
                this.RaisePropertyChanged();
            }
        }

        protected override void OnSelectableOverlayVisibilityChanged(bool visible)
        {
            base.OnSelectableOverlayVisibilityChanged(visible);
            // Listeners are told only after the base class has handled the change.
            this.SwitchOnChanged?.Invoke(this, visible);
        }
    }
}
