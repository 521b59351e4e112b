/*
 * Identifies an entity to locate by guid and overlay name, built either from raw strings or from a
 * model. The model overload keeps the model and derives both strings from it.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class EntityLocateMessage
    {
        public EntityLocateMessage(string entityGuid,string overlayName)
        {
            EntityGuid = entityGuid;
            OverlayName = overlayName;
        }

        public EntityLocateMessage(ModelBase model, string entityGuid = null)
        {
            Model = model;
            // A null guid falls back to the model's GuidKey, and a null model makes this or the
            // next line throw.
            EntityGuid = entityGuid ?? model.GuidKey;
            OverlayName = model.GetType().Name;
        }

        public string EntityGuid { get; }
        public string OverlayName { get; }

        public ModelBase Model { get; }
        public object ModelObj => Model;
    }
}
