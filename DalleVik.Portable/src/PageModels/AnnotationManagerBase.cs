using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Annotation manager base.
    ///
    /// Manages the addition and removal of map pins (aka annotations, this class was created
    /// to serve MapViewModel).
    /// </summary>
    public abstract class AnnotationManagerBase<TModel, TAnnotation> : IEnableLogger, IMessenger
		where TModel : ModelWithLocation
		where TAnnotation : Annotation, new()
    {
        #region Members

        private IMapOperations mapOperations;
		private TAnnotation activeAnnotation = null;
        private readonly object mergeAnnotationLock = new object ();

        #endregion

        #region Constructors

        public AnnotationManagerBase()
        {
            // The placeholder keeps map calls working before a real map is attached, so merges and
            // highlights never hit a null reference.
            mapOperations = new NullIMapOperations();
            Annotations = new List<TAnnotation>();
        }

        #endregion

        #region Properties

        public IMapOperations MapOperations
        {
            get { return this.mapOperations; }
            set
            {
                // Each new map rebuilds its pins; callers can await AnnotationsInitialized to know
                // when that has finished.
                this.mapOperations = value;
                this.AnnotationsInitialized = this.RefreshAnnotations ();
            }
        }

        public Task AnnotationsInitialized { get; set; }

        protected List<TAnnotation> Annotations { get; set; }

        #endregion

        #region Annotation Operations

        /// <summary>
        /// Styles an annotation with the highlight colours to indicate that it is the one
        /// currently being shown in a detail view.
        ///
        /// Uses IMapOperations.
        /// </summary>
        /// <param name="toBeActive">GUID of the model of the annotation to be styled.</param>
        protected void MakeAnnotationActive(Guid toBeActive)
        {
			// Throws if two pins share the guid, and the next line throws if none matches, so the
			// model must already have a pin.
			var toactivate = this.Annotations.SingleOrDefault (a => a.ModelGuid == toBeActive);
			this.activeAnnotation = toactivate;
			this.mapOperations.AddHighlightToAnnotation (toactivate.Id);
        }

        /// <summary>
		/// Removes the highlight styling from all annotations.
        ///
        /// Uses IMapOperations.
        /// </summary>
        protected void DeactivateAnnotations()
        {
			// When nothing is highlighted, -1 is passed as the id, so the map receives a value
			// that no pin carries.
			var toDeactivateId = this.activeAnnotation != null ? this.activeAnnotation.Id : -1;
			this.mapOperations.RemoveHighlightFromAnnotation (toDeactivateId);
			this.activeAnnotation = null;
        }

        #endregion

        #region Annotation Operations Abstract/Delegated Implementations

        protected abstract Task RefreshAnnotations();

		protected abstract void DecorateAnnotation(TAnnotation annotation, TModel entity, bool isSelected);

        /// <summary>
        /// Removes stale annotations, updates those with locations or text changes, and adds new ones.
        /// Updates this.Annotations to the set mirroring those currently on the map.
        /// </summary>
        /// <param name="updatedEntityList"></param>
        protected void MergeAnnotations(IEnumerable<TModel> updatedEntityList)
        {
            // since this is getting called on a background thread, I think this fixes anomolies that let even more
            // spurious waypoints in.
            lock (this.mergeAnnotationLock) {
                // update any we already know about, if they've changed
                // if the waypoint has already been highlighted, we may be updating the waypoint list after
				// an annotation has been activated, so don't decorate it as active will make it not have the hightlight
                var stale = from a in this.Annotations
                    where updatedEntityList.Any (e => { return e.Guid == a.ModelGuid; })
                                      select a;

                foreach (var anno in stale) {
                    // Single throws if the incoming list holds two models with the same guid, so
                    // the list must not contain duplicate guids.
                    anno.GeoCoordinate = updatedEntityList.Single (e => e.Guid == anno.ModelGuid).GeoCoordinate;
	                // Decorating with isSelected false drops a highlight the map may still show,
	                // and activeAnnotation is left pointing at this pin.
	                DecorateAnnotation(anno, updatedEntityList.Single (e => e.Guid == anno.ModelGuid), false);

                    this.MapOperations.UpdateAnnotationPosition (anno);
                }

                // add ones we don't know about
                var addWaypoints =
                    from r in updatedEntityList
                    where this.Annotations.All (p => p.ModelGuid != r.Guid)
                                      select r;

                var annosToAdd = new List<TAnnotation> ();

                foreach (var w in addWaypoints) {
                    var anno = new TAnnotation () {
                        ModelGuid = w.Guid,
                        GeoCoordinate = w.GeoCoordinate,
                        PinImageOffsetX = 0,
                        PinImageOffsetY = 0
                    };
					DecorateAnnotation(anno, w, false);

                    annosToAdd.Add (anno);
                }

                if (annosToAdd.Count > 0) {
                    // With an empty incoming list nothing is added, and every existing pin is
                    // removed below.
                    this.Log ().Debug ("{0} of {1} annotations need creating", annosToAdd.Count (), updatedEntityList.Count ());

                    this.Annotations.AddRange (annosToAdd);
                    this.MapOperations.AddAnnotations (annosToAdd, false);
                }

                // remove ones we don't need anymore
                var removeAnnos = this.Annotations.Where (p => updatedEntityList.All (r => r.Guid != p.ModelGuid)).ToList ();

                foreach (var anno in removeAnnos) {
                    // find it in the main list and remove it
                    TAnnotation toRemove = this.Annotations.Find (a => a.ModelGuid == anno.ModelGuid);
                    this.Annotations.Remove (toRemove);
                }

                if (removeAnnos.Count > 0) {
                    this.Log ().Debug ("{0} of {1} annotations need deleting", removeAnnos.Count (), updatedEntityList.Count ());

                    // The map is told about removals only after the list has been updated, all
                    // inside the lock, so Annotations matches the map once the merge ends.
                    this.MapOperations.RemoveAnnotations (removeAnnos);
                }
            }
        }

        #endregion

        /// <summary>
        /// Both waypoints and radio stations show additional detail in a drawer, dynamically laoded using NavigateToMapDrawer&lt;TDrawer&gt;.
        ///
        /// NavigateToMapItemDetailMessage is sent out with the loaded view model so that MapViewModel has the opportunity to subscribe and be notified
        /// in order to legibly display the info in another separate view. Steps:
        /// 1) these sown members need to resolve the requested view model
        /// 2) they then load / prepare that view model with the supplied data
        /// 3) finally, they push a message saying a view needs to be loaded and injected from the MapViewModel (see below)
        /// </summary>
        /// <param name="parameter">Parameters (should be an anonymous type always)</param>
        /// <typeparam name="TDrawer">Type of drawer view model.</typeparam>
        protected void NavigateToMapDrawer<TDrawer>(object parameter = null) where TDrawer : DrawerViewModel
        {
            // The parameter is passed to the resolver unchanged; the view model that comes back is
            // published so MapViewModel can open it in the drawer.
            TDrawer viewModel = ViewModelBase.ResolveViewModel<TDrawer>(parameter);
            this.Publish (new NavigateToMapItemDetailMessage (viewModel, true));

        }
    }
}
