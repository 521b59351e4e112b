/*
 * Hands a share, the model it refers to and an optional parent model with a location to a shared
 * content drawer; all three are fixed after construction.
 */
namespace DalleVik.Portable.Models
{
    public class SharedContentDrawerArguments
    {
        public SharedContentDrawerArguments(Share share, ModelBase model, ModelWithLocation parentModel = null)
        {
            Share = share;
            Model = model;
            ParentModel = parentModel;
        }

        public Share Share { get; private set; }

        public ModelBase Model { get; private set; }

        public ModelWithLocation ParentModel { get; private set; }
    }
}
