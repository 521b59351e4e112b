/*
 * Manages a selectable map overlay for entities of type T, either backed by a live collection of
 * models or baked into vector tiles, and keeps the selection in step with the map. EnableSelection
 * must run first: it builds the selected and unselected layer selectors from root layer names,
 * creates the overlay, adds it to the map and subscribes once to the selection messages on the
 * event hub. Map taps, direct calls and hub messages all feed SetSelectedIds, which writes the
 * joined ids into the SELECTED_ID filter variable of every layer selector. SelectedEntities holds
 * the matching model objects for live overlays and is emptied by ClearSelectedIds, which publishes
 * a ModelUpdatedMessage for each entity. Derived classes supply id lookup, feature conversion and
 * drawer display, and CleanUp releases the hub subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Selection state lives in three linked forms: SelectedIds as strings that drive layer
    /// filters, SelectedEntities as model objects for live overlays, and the selected and
    /// unselected layer selector lists.
    /// </summary>
    public abstract class SelectableMapPluginBase<T> : SelectableMapPlugin, IMapPluginWithDrawer, Splat.IEnableLogger
    {
        // This property is used to refer to the selected entity in the currently displayed filter.
        // It is set as a filter variable for this plugin's selectable overlay and all selected layers.
        public const string SelectedIdVariable = "SELECTED_ID";
        public const string SelectedIdNone = "";

        protected IThreadInvocationHelper threadHelper;

        /// <summary>
        /// The name of the overlay this plugin is managing.
        /// </summary>
        /// <value>The name of the overlay.</value>
        private string overlayName;
        /// <summary>
        /// Defaults to the simple name of T, computed once and cached, so T = TrailSystem gives
        /// "TrailSystem". IsThisPluginOverlay compares incoming overlay names against this value,
        /// so a derived class whose overlay is named differently must override it.
        /// </summary>
        protected virtual string OverlayName
        {
            get { return overlayName ?? (overlayName = typeof(T).Name); }
        }

        // True if subscribed to messages from EventHub.
        private bool isSubscribed;

        // Subscription token for subscriptions to the event hub
        private object entitiesSelectedMessageToken;
        /// <summary>
        /// SubscribeToSelectionEvents sets these tokens together. CleanUp unsubscribes and nulls
        /// each one, so a second CleanUp call does nothing.
        /// </summary>
        private object entitySelectedMessageToken;
        private object entityLocateMessageToken;
        private object entityDeselectedMessageToken;
        private object allEntitiesDeselectedMessageToken;

        /// <summary>
        /// ShowDrawer&lt;TDrawer&gt; raises this with the drawer type, the parameter and false.
        /// </summary>
        public event ShowDrawerRequestedDelegate ShowDrawerRequested;

        protected IEventHub EventHub { get; }
        protected IRidePlanningService RidePlanningService { get; }

        VectorMapOverlay selectableOverlay;
        protected VectorMapOverlay SelectableOverlay
        {
            // Throws InvalidOperationException until EnableSelection assigns the overlay. The
            // setter raises change notification only when the reference differs.
            get { return selectableOverlay ?? throw new System.InvalidOperationException($"Call this.{nameof(EnableSelection)}() before getting {nameof(SelectableOverlay)}."); }
            private set
            {
                if (object.Equals(selectableOverlay, value)) { return; }
                selectableOverlay = value;
                RaisePropertyChanged();
            }
        }
        // If models exist for entities on the map, they can be displayed as selectable, dynamic
        // overlays where the active model state can be set.
        ObservableCollectionEx<T> dynamicEntities;
        /// <summary>
        /// This is null for baked overlays. MapTapped, OnEntitySelected and the locate handler use
        /// this null check to choose between model lookup and baked feature handling.
        /// </summary>
        protected ObservableCollectionEx<T> DynamicEntities
        {
            get { return dynamicEntities; }
            private set
            {
                if (object.Equals(DynamicEntities, value)) { return; }
                dynamicEntities = value;
                RaisePropertyChanged();
            }
        }

        // If models don't exist for entities on the map, they must be displayed as baked into the tiles.
        // This is done via selectable styles applied to the entity layers when they return selected entities.
        List<LayerSelector> selectedLayers;
        /// <summary>
        /// SetPluginLayers rebuilds this list: one selector per root name plus every
        /// OnlySelectedLayers entry, all made visible.
        /// </summary>
        protected List<LayerSelector> SelectedLayers
        {
            get { return selectedLayers; }
            private set
            {
                if (object.Equals(SelectedLayers, value)) { return; }
                selectedLayers = value;
                RaisePropertyChanged();
            }
        }

        List<LayerSelector> unselectedLayers;
        /// <summary>
        /// Holds one selector per root name, and these follow the overlay's visibility through
        /// OnSelectableOverlayVisibilityChanged. The list is null until EnableSelection runs.
        /// </summary>
        protected List<LayerSelector> UnselectedLayers
        {
            get { return unselectedLayers; }
            private set
            {
                if (object.Equals(UnselectedLayers, value)) { return; }
                unselectedLayers = value;
                RaisePropertyChanged();
            }
        }

        List<T> selectedEntities = new List<T>();
        /// <summary>
        /// Only ClearSelectedIds removes entries. SelectEntity, OnEntitySelected and the
        /// multi-select handler append without clearing.
        /// </summary>
        protected List<T> SelectedEntities
        {
            get { return selectedEntities; }
            private set
            {
                if (object.Equals(SelectedEntities, value)) { return; }
                selectedEntities = value;
                RaisePropertyChanged();
            }
        }
        IEnumerable<string> selectedIds = new List<string>();
        /// <summary>
        /// The whole sequence is replaced rather than mutated. Within this class every change goes
        /// through SetSelectedIds, which also refreshes the layer filters, so assigning this setter
        /// directly leaves the filters stale.
        /// </summary>
        protected IEnumerable<string> SelectedIds
        {
            get { return selectedIds; }
            set
            {
                if (object.Equals(SelectedIds, value)) { return; }
                selectedIds = value;
                RaisePropertyChanged();
            }
        }

        List<LayerSelector> onlySelectedLayers = new List<LayerSelector>();
        /// <summary>
        /// Derived classes fill this before EnableSelection. SetPluginLayers copies its entries
        /// into SelectedLayers and makes them visible, so entries added later are only picked up by
        /// another EnableSelection call.
        /// </summary>
        protected List<LayerSelector> OnlySelectedLayers
        {
            get { return onlySelectedLayers; }
            set
            {
                if (object.Equals(OnlySelectedLayers, value)) { return; }
                onlySelectedLayers = value;
                RaisePropertyChanged();
            }
        }

        public SelectableMapPluginBase(
            IEventHub eventHub,
            IRidePlanningService ridePlanningService,
            IThreadInvocationHelper threadHelper)
        {
            this.EventHub = eventHub;
            this.RidePlanningService = ridePlanningService;
            this.threadHelper = threadHelper;
        }

        /// <summary>
        /// Clears only when at least one id is selected. Clearing also runs the clear hook and
        /// publishes a ModelUpdatedMessage for each selected entity.
        /// </summary>
        public override void BeforeMapTapped()
        {
            if (SelectedIds != null && SelectedIds.Any())
            {
                ClearSelectedIds();
            }
        }

        /// <summary>
        /// Returns true when the tapped feature resolves to this plugin's entity and a drawer was
        /// requested. It returns false for a tap with no feature, an id missing from
        /// DynamicEntities, or a baked feature the derived class rejects.
        /// </summary>
        public async override Task<bool> MapTapped(ILatLon position, MapFeature tappedFeature)
        {
            if (tappedFeature != null)
            {
                // The feature's "id" attribute is matched against GetEntityId for live entities,
                // or passed as the key for baked ones.
                var guid = tappedFeature.StringAttributes["id"];

                if (this.DynamicEntities != null)
                {
                    // Linear search through the live collection, comparing ids by string equality.
                    var e = this.DynamicEntities.FirstOrDefault(_ => GetEntityId(_) == guid);
                    if (e != null)
                    {
                        // Select the entity
                        this.SelectEntity(e);

                        // If we are in ride planning mode and the selected entity is a planned ride,
                        // show the drawer with the ride planning panel open
                        var selectedPosition = tappedFeature as PointFeature;
                        // The coordinate overload is used only for a PlannedRide tapped as a point
                        // feature in ride planning mode. The base version of that overload does
                        // nothing, so a derived class must override it for this path to show a
                        // drawer.
                        if (RidePlanningService.IsInRidePlanningMode &&
                           e is Models.V2.PlannedRide &&
                           selectedPosition != null)
                        {
                            await this.ShowDrawer(e, selectedPosition.Coordinate).ConfigureAwait(true);
                        }
                        else
                        {
                            // Show drawer
                            await this.ShowDrawer(e).ConfigureAwait(true);
                        }

                        // Move map if selected plugin has marker
                        MoveCameraToPinCenter(position);

                        //  Marker was tapped, return true for handled
                        return true;
                    }
                }
                else
                {
                    // Baked path: OnBakedFeatureSelectedFromMap decides whether the feature
                    // belongs to this plugin, and if it does, its id becomes the selection.
                    if (SelectBakedEntity(guid, tappedFeature))
                    {
                        // TrailSystem and Parcel drawers get a model parsed from the feature,
                        // while other types get only the id string.
                        if (typeof(T) == typeof(TrailSystem) || typeof(T) == typeof(Parcel))
                        {
                            var model = ParseBakedData(tappedFeature);
                            await this.ShowDrawer(model).ConfigureAwait(true);
                        }
                        else
                        {
                            await this.ShowDrawer(guid).ConfigureAwait(true);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each subscription is released only if its token is set, and the token is then nulled.
        /// This makes a repeated call, or a call before EnableSelection, a no-op.
        /// </summary>
        public override void CleanUp()
        {
            if (this.entitiesSelectedMessageToken != null)
            {
                this.EventHub.Unsubscribe<EntitiesSelectedMessage>(this.entitiesSelectedMessageToken);
                this.entitiesSelectedMessageToken = null;
            }

            if (this.entitySelectedMessageToken != null)
            {
                this.EventHub.Unsubscribe<EntitySelectedMessage>(this.entitySelectedMessageToken);
                this.entitySelectedMessageToken = null;
            }

            if (this.entityLocateMessageToken != null)
            {
                this.EventHub.Unsubscribe<EntityLocateMessage>(this.entityLocateMessageToken);
                this.entityLocateMessageToken = null;
            }

            if (this.entityDeselectedMessageToken != null)
            {
                this.EventHub.Unsubscribe<EntityDeselectedMessage>(this.entityDeselectedMessageToken);
                this.entityDeselectedMessageToken = null;
            }

            if (this.allEntitiesDeselectedMessageToken != null)
            {
                this.EventHub.Unsubscribe<AllEntitiesDeselectedMessage>(this.allEntitiesDeselectedMessageToken);
                this.allEntitiesDeselectedMessageToken = null;
            }
        }

        public abstract Task ShowDrawer(object parameter);

        /// <summary>
        /// Must return the same string that tapped features carry in their "id" attribute, because
        /// taps, messages and the bound feature collection all match on it.
        /// </summary>
        protected abstract string GetEntityId(T entity);

        /// <summary>
        /// CreateOverlayAsync binds this to DynamicEntities to produce the features drawn for each
        /// entity.
        /// </summary>
        protected abstract Task<IEnumerable<MapFeature>> EntityToFeatures(T entity);

        /// <summary>
        /// Used by the multi-select handler. A null result skips that entity's hook and
        /// ModelUpdatedMessage, but its id is still selected.
        /// </summary>
        protected abstract T GetEntity(string entityId);

        /// <summary>
        /// The default ignores the position and completes at once. MapTapped calls it only for
        /// planned rides in ride planning mode.
        /// </summary>
        public virtual Task ShowDrawer(object parameter, ILatLon tappedPos)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Selects the model with locating turned on. The overlay name must still pass
        /// IsThisPluginOverlay, otherwise this plugin's selection is cleared instead.
        /// </summary>
        public void LocateEntity(string overlayName, T model)
        {
            var entityGuid = GetEntityId(model);
            OnEntitySelected(overlayName, true, entityGuid, model);
        }

        /// <summary>
        /// Enables entity selection for this plugin's overlay.
        /// </summary>
        /// <param name="dynamicEntities">Only used if the overlay is created directly from a query of live saved entities.</param>
        /// <param name="rootLayerNames">If any of these layers exist completely client-side (not derived from the server), they'll also be selectable when the type names match.</param>
        protected async Task EnableSelection(ObservableCollectionEx<T> dynamicEntities, params string[] rootLayerNames)
        {
            // Layers must exist first, because CreateOverlayAsync and UpdateFilterVariables read
            // SelectedLayers and UnselectedLayers.
            this.SetPluginLayers(rootLayerNames);

            this.DynamicEntities = dynamicEntities;

            // A null collection makes the overlay baked, with no bound features.
            this.SelectableOverlay = await this.CreateOverlayAsync(this.DynamicEntities).ConfigureAwait(true);

            this.Mapbox.Overlays.Add(this.SelectableOverlay);

            this.SelectableOverlay.VisibilityChanged += this.SelectableOverlay_VisibilityChanged;
            // Applies the current visibility to the unselected layers right away, since the event
            // only reports later changes.
            this.OnSelectableOverlayVisibilityChanged(this.SelectableOverlay.IsVisible);

            // Copies any existing selection into the new layers' SELECTED_ID variable.
            this.UpdateFilterVariables();

            // Subscribes only on the first call, so calling EnableSelection again does not deliver
            // each message twice.
            if (!this.isSubscribed)
            {
                this.isSubscribed = true;
                this.SubscribeToSelectionEvents();
            }
        }

        /// <summary>
        /// Publish a show drawer request for the given type of drawer.
        /// Use this to show the drawer from within a plugin.
        /// </summary>
        /// <param name="entity">Parameters to pass to the drawer model</param>
        /// <typeparam name="TDrawer">The type of drawer to show</typeparam>
        protected void ShowDrawer<TDrawer>(object entity) where TDrawer : DrawerViewModelBase
        {
            ShowDrawerRequested?.Invoke(typeof(TDrawer), entity, false);
        }

        /// <summary>
        /// Builds one FilterProperties object holding SELECTED_ID and assigns that same object to
        /// every selected and unselected selector. When the lists are null, before SetPluginLayers
        /// has run, nothing is assigned.
        /// </summary>
        protected void UpdateFilterVariables()
        {
            var filterVariables = new FilterProperties(
                new FilterProperty(SelectedIdVariable, this.GetSelectedIdString())
            );
            var layers = this.SelectedLayers?.Union(this.UnselectedLayers) ?? this.UnselectedLayers;
            if (layers != null)
            {
                foreach (var layer in layers)
                {
                    layer.FilterVariables = filterVariables;
                }
            }
        }

        /// <summary>
        /// Ids {"a","b"} give "a, b", and a single id gives that id alone.
        /// </summary>
        protected string GetSelectedIdString()
        {
            if (this.SelectedIds == null) { return string.Empty; }
            return string.Join(", ", this.SelectedIds);
        }

        /// <summary>
        /// Filters are reset first, then each previously selected entity gets OnClearSelectedEntity
        /// and a ModelUpdatedMessage before the list is emptied. The loop iterates the live list,
        /// so those hooks and handlers must not change SelectedEntities.
        /// </summary>
        protected void ClearSelectedIds()
        {
            this.SetSelectedIds(new List<string>());

            var selected = this.SelectedEntities;
            foreach (var entity in selected)
            {
                this.OnClearSelectedEntity(entity);
                this.EventHub.Publish(new ModelUpdatedMessage<T>(entity));
            }
            this.SelectedEntities.Clear();
        }

        /// <summary>
        /// A null argument is ignored and keeps the previous selection, while an empty list clears
        /// it.
        /// </summary>
        protected void SetSelectedIds(IEnumerable<string> ids)
        {
            if (ids == null) { return; }
            this.SelectedIds = ids;
            this.UpdateFilterVariables();
        }

        /// <summary>
        /// This is async void, so callers cannot await it and continue before the entity is
        /// resolved. Any exception from LoadEntity is not returned to the caller.
        /// </summary>
        protected async void OnEntitySelected(string overlayName, bool locateEntityOnMap, string entityGuid, T model = default)
        {
            if (this.IsThisPluginOverlay(overlayName))
            {
                // Lets a derived class rewrite the incoming id before it is stored, and the
                // default returns it unchanged.
                entityGuid = this.PreProcessId(overlayName, entityGuid);
                this.SetSelectedIds(new List<string> { entityGuid });

                if (this.DynamicEntities != null)
                {
                    var firstSelectedId = this.SelectedIds.FirstOrDefault();

                    if (!string.IsNullOrWhiteSpace(firstSelectedId))
                    {
                        // Lookup order is the live collection, then LoadEntity, whose default
                        // yields default(T), then the model the caller passed.
                        var e = this.DynamicEntities.FirstOrDefault(_ => GetEntityId(_) == firstSelectedId)
                            ?? await LoadEntity(firstSelectedId).ConfigureAwait(true)
                            ?? model;

                        if (e != null)
                        {
                            this.OnMyEntitySelected(e);
                            this.SelectedEntities.Add(e);
                            if (locateEntityOnMap) { this.LocateMyEntity(e); }
                        }
                    }
                }
                else
                {
                    // A baked overlay has no entity list, so only a supplied model is used, and it
                    // is not added to SelectedEntities.
                    if (model != null)
                    {
                        this.OnMyFeatureSelected(model);
                        if (locateEntityOnMap) { this.LocateMyEntity(model); }
                    }
                }
            }
            else
            {
                // Selecting on another overlay deselects everything here.
                this.ClearSelectedIds();
            }
        }

        protected virtual string PreProcessId(string overlayName, string entityId) { return entityId; }

        /// <summary>
        /// Replaces the ids with this entity's id but appends to SelectedEntities, so earlier
        /// entities stay there until ClearSelectedIds.
        /// </summary>
        protected void SelectEntity(T entity)
        {
            this.SetSelectedIds(new List<string> { this.GetEntityId(entity) });
            this.SelectedEntities.Add(entity);
            this.OnMyEntitySelected(entity);
        }

        /// <summary>
        /// The default yields no entity, so OnEntitySelected falls back to the caller's model.
        /// </summary>
        protected virtual Task<T> LoadEntity(string entityId)
        {
            return Task.FromResult<T>(default(T));
        }

        protected virtual void MoveCameraToPinCenter(ILatLon position)
        {
            // When receiving a selectable map tap, move the camera center to
            // the pin if in ride planning mode, currently only used for Plugins
            // that rely on pins to be repositioned
            if (RidePlanningService.IsInRidePlanningMode)
            {
                var geoCoord = new GeoCoordinate(position);
                // An invalid coordinate leaves the camera unchanged.
                if (geoCoord.IsValid())
                {
                    // Centres on the tapped position with zero tilt and an AnimationTime of 500.
                    this.Mapbox.FineTargetCamera = new CameraUpdate
                    {
                        Center = geoCoord,
                        Tilt = 0,
                        AnimationTime = 500,
                    };
                }
            }
        }

        /// <summary>
        /// Queries a baked feature set to determine if anything was tapped and updates the selection accordingly.
        /// </summary>
        protected bool SelectBakedEntity(string guidKey, MapFeature feature)
        {
            // The default hook returns false, so baked selection does nothing until a derived
            // class overrides OnBakedFeatureSelectedFromMap.
            var selected = this.OnBakedFeatureSelectedFromMap(guidKey, feature);
            if (selected)
            {
                this.SetSelectedIds(new List<string> { guidKey });
            }
            return selected;
        }

        protected virtual bool OnBakedFeatureSelectedFromMap(string guidKey, MapFeature feature) { return false; }

        /// <summary>
        /// The default returns an empty ModelWithLocation, so MapTapped passes TrailSystem and
        /// Parcel drawers real data only if a derived class overrides this.
        /// </summary>
        protected virtual ModelWithLocation ParseBakedData(MapFeature feature)
        {
            return new ModelWithLocation();
        }

        /// <summary>
        /// Only unselected layers follow the overlay, and selected ones are left visible. This
        /// throws if it runs before SetPluginLayers, because UnselectedLayers is null then.
        /// </summary>
        protected virtual void OnSelectableOverlayVisibilityChanged(bool visible)
        {
            // When the overlay is hidden, make sure all of the unselected layers are hidden as well.
            foreach (var layer in this.UnselectedLayers)
            {
                layer.LayerVisibility = visible;
            }
        }

        #region Placeholders
        // These placeholders exist so that derived classes can ignore events if the necessary
        // information isn't present in the message.

        protected virtual void OnMyEntitySelected(T entity) { }

        /// <summary>
        /// Called for each entity resolved from a multi-select message, before it is added to
        /// SelectedEntities.
        /// </summary>
        protected abstract void OnEntitiesSelectedMessageHandle(T entity);

        protected virtual void LocateMyEntity(T entity) { }
        protected virtual void OnMyFeatureSelected(T model) { }

        /// <summary>
        /// ClearSelectedIds calls this for each entity leaving the selection, before its
        /// ModelUpdatedMessage is published.
        /// </summary>
        protected abstract void OnClearSelectedEntity(T entity);

        /// <summary>
        /// Uses string equality, which is ordinal and case-sensitive.
        /// </summary>
        protected virtual bool IsThisPluginOverlay(string overlayName)
        {
            return this.OverlayName == overlayName;
        }

        #endregion Placeholders

        #region Event Handlers

        /// <summary>
        /// Collects ids only from messages for this overlay and skips blank ids. For example,
        /// messages (this overlay, "a"), (other, "b") and (this overlay, " ") select just ["a"]. It
        /// does not clear earlier entities first, and it sets the ids once after the loop.
        /// </summary>
        private void OnEntitiesSelectedMessageReceived(EntitiesSelectedMessage msg)
        {
            try
            {
                if (!this.AreMessagesEnabled || msg == null || msg.Messages == null) { return; }

                var selectedGuids = new List<string>();
                foreach (var m in msg.Messages)
                {
                    // Skip if it's not this overlay or has invalid ID
                    if (!this.IsThisPluginOverlay(m.OverlayName) ||
                        string.IsNullOrEmpty(m.EntityGuid) || string.IsNullOrWhiteSpace(m.EntityGuid))
                    {
                        continue;
                    }

                    selectedGuids.Add(m.EntityGuid);

                    // Get the entity associated with this guid
                    var entity = this.GetEntity(m.EntityGuid);

                    if (entity != null)
                    {
                        this.OnEntitiesSelectedMessageHandle(entity);

                        this.SelectedEntities.Add(entity);
                        this.EventHub.Publish(new ModelUpdatedMessage<T>(entity));
                    }
                }

                // An empty list still replaces the selection, which clears the ids but not
                // SelectedEntities.
                this.SetSelectedIds(selectedGuids);
            }
            catch (System.Exception ex)
            {
                // Logs the entity count and each message's guid, overlay and model, then swallows
                // the exception.
                var debuggingInfo = new StringBuilder();
                debuggingInfo.Append($"SelectedEntities.Count='{this.SelectedEntities?.Count}'");
                if (msg?.Messages != null)
                {
                    debuggingInfo.Append($"Incoming Messages.Count='{msg.Messages.Count()}'");
                    foreach (var m in msg.Messages)
                    {
                        debuggingInfo.AppendLine($"   - Message: EntityGuid='{m?.EntityGuid}', OverlayName='{m?.OverlayName}', Model='{m?.Model}'");
                    }
                }
                this.Log().Error(ex, $"Failed to process EntitiesSelectedMessage.{Environment.NewLine}{debuggingInfo}");
            }
        }

        private void OnEntitySelectedMessageReceived(EntitySelectedMessage msg)
        {
            if (!this.AreMessagesEnabled) { return; }
            // A model of another type is ignored, while a null model still selects by id.
            if (msg.ModelObj == null || msg.ModelObj is T)
            {
                this.OnEntitySelected(msg.OverlayName, msg.LocateEntityOnMap, msg.EntityGuid, (T)msg.ModelObj);
            }
        }

        private void OnEntityLocateMessageReceived(EntityLocateMessage msg)
        {
            if (!this.AreMessagesEnabled) { return; }
            // For live overlays the currently selected entity takes priority over the message's
            // model. Messages for other overlays are ignored.
            if (IsThisPluginOverlay(msg.OverlayName))
            {
                if (this.DynamicEntities != null)
                {
                    // Only fetch if the overlay is selectable based on responses from the server.
                    var firstSelectedId = this.SelectedIds.FirstOrDefault();

                    if (!string.IsNullOrWhiteSpace(firstSelectedId))
                    {
                        var entity = this.DynamicEntities.FirstOrDefault(e => GetEntityId(e) == firstSelectedId);
                        if (entity != null)
                        {
                            this.LocateMyEntity(entity);
                            return;
                        }
                    }
                }

                if (msg.ModelObj != null && msg.ModelObj is T)
                {
                    this.LocateMyEntity((T)msg.ModelObj);
                }
            }
        }

        private void OnEntityDeselectedMessageReceived(EntityDeselectedMessage msg)
        {
            if (!this.AreMessagesEnabled) { return; }
            // Clears only when the message names this plugin's overlay.
            if (IsThisPluginOverlay(msg.OverlayName))
            {
                this.ClearSelectedIds();
            }
        }

        private void OnAllEntitiesDeselectedMessageReceived(AllEntitiesDeselectedMessage msg)
        {
            if (!this.AreMessagesEnabled) { return; }
            if (msg.ModelObj == null || msg.ModelObj is T)
            {
                this.OnEntitySelected(msg.OverlayName, msg.LocateEntityOnMap, msg.EntityGuid, (T)msg.ModelObj);
            }
        }

        private void SubscribeToSelectionEvents()
        {
            // Handlers are registered through SubscribeOnUiThread, and the tokens are kept for
            // CleanUp.
            this.entitiesSelectedMessageToken = this.EventHub.SubscribeOnUiThread<EntitiesSelectedMessage>(this.OnEntitiesSelectedMessageReceived);
            this.entitySelectedMessageToken = this.EventHub.SubscribeOnUiThread<EntitySelectedMessage>(this.OnEntitySelectedMessageReceived);
            this.entityLocateMessageToken = this.EventHub.SubscribeOnUiThread<EntityLocateMessage>(this.OnEntityLocateMessageReceived);
            this.entityDeselectedMessageToken = this.EventHub.SubscribeOnUiThread<EntityDeselectedMessage>(this.OnEntityDeselectedMessageReceived);
            this.allEntitiesDeselectedMessageToken = this.EventHub.SubscribeOnUiThread<AllEntitiesDeselectedMessage>(this.OnAllEntitiesDeselectedMessageReceived);
        }

        private void SelectableOverlay_VisibilityChanged(object sender, EventArgs e)
        {
            this.OnSelectableOverlayVisibilityChanged(this.SelectableOverlay.IsVisible);
        }

        #endregion Event Handlers

        #region Utility Methods

        /// <summary>
        /// The root "Trails" yields selectors for ids starting with "TrailsUnselected" and
        /// "TrailsSelected", and the selected one is made visible. Fresh lists replace the old
        /// ones, so earlier selectors are dropped.
        /// </summary>
        private void SetPluginLayers(params string[] rootLayerNames)
        {
            this.UnselectedLayers = new List<LayerSelector>();
            this.SelectedLayers = new List<LayerSelector>();

            // Add model layers from RootLayerNames
            if (rootLayerNames != null)
            {
                foreach (var root in rootLayerNames)
                {
                    // Setup the unselected styles
                    var unselected = LayerSelector.IdStartsWith(root + "Unselected");
                    this.UnselectedLayers.Add(unselected);

                    // Setup the selected styles
                    var selected = LayerSelector.IdStartsWith(root + "Selected");
                    selected.LayerVisibility = true;
                    this.SelectedLayers.Add(selected);
                }
            }

            // Add in any "only selected" layers defined by the sub-classes
            foreach (var layer in this.OnlySelectedLayers)
            {
                layer.LayerVisibility = true;
                this.SelectedLayers.Add(layer);
            }
        }

        private ObservableCollectionEx<LayerSelector> CreateOverlayLayers()
        {
            // Selected selectors come before unselected ones in the overlay's layer list.
            var layers = new ObservableCollectionEx<LayerSelector>(this.SelectedLayers);
            layers.AddRange(this.UnselectedLayers);
            return layers;
        }

        /// <summary>
        /// IsBaked is true when there is no live collection. For a live collection, the features
        /// are bound to it with GetEntityId and EntityToFeatures as the id and feature callbacks.
        /// </summary>
        private async Task<VectorMapOverlay> CreateOverlayAsync(ObservableCollection<T> dynamicEntities)
        {
            var overlay = new VectorMapOverlay
            {
                Name = this.OverlayName,
                IsBaked = dynamicEntities == null,
                Layers = this.CreateOverlayLayers(),
            };

            if (dynamicEntities != null)
            {
                overlay.Features = await BoundCollection<MapFeature>.Create<ObservableCollection<T>, MapFeature>(
                    dynamicEntities,
                    (obj) => this.GetEntityId((T)obj),
                    null,
                    (obj) => this.EntityToFeatures((T)obj),
                    null).ConfigureAwait(true);
            }
            return overlay;
        }

        #endregion
    }
    /// <summary>
    /// Lets callers select by guid and ModelBase without knowing T. The call is dropped when
    /// AreMessagesEnabled is false.
    /// </summary>
    public abstract class SelectableMapPlugin : MapPlugin
    {
        /// <summary>
        /// Sets the selected entity to the entity represented by the entityGuid on the
        /// overlay specified by overlayName.
        /// </summary>
        /// <param name="entityGuid">Entity guid.</param>
        /// <param name="overlayName">Overlay name.</param>
        /// <param name="model"></param>
        public void SelectEntity(string entityGuid, string overlayName, ModelBase model, bool locateEntityOnMap = false)
        {
            if (!this.AreMessagesEnabled) { return; }
            this.OnEntitySelected(overlayName, locateEntityOnMap, entityGuid, model);
        }

        protected abstract void OnEntitySelected(string overlayName, bool locateEntityOnMap, string entityGuid, ModelBase model);
    }
}
