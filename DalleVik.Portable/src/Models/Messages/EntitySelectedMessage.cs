/*
 * Describes a selected entity by guid and overlay name, with an optional request to locate it on
 * the map; the model overload derives both strings from the model and keeps it.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class EntitySelectedMessage
    {
        public EntitySelectedMessage(string entityGuid, string overlayName, bool locateEntityOnMap = false)
        {
            EntityGuid = entityGuid;
            OverlayName = overlayName;
            LocateEntityOnMap = locateEntityOnMap;
        }

        public EntitySelectedMessage(ModelBase model, string entityGuid = null, bool locateEntityOnMap = false)
        {
            Model = model;
            // A null guid falls back to model.GuidKey; the model itself must not be null.
            EntityGuid = entityGuid ?? model.GuidKey;
            // The runtime class name is used, so a subclass instance reports its own name, not
            // ModelBase.
            OverlayName = model.GetType().Name;
            LocateEntityOnMap = locateEntityOnMap;
        }

        public string EntityGuid { get; }
        public string OverlayName { get; }

        public ModelBase Model { get; }
        /// <summary>
        /// Model typed as object; null when the string constructor was used.
        /// </summary>
        public object ModelObj => Model;

        public bool LocateEntityOnMap { get; }
    }
}
