namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Represents a cloud model that has been successfully updated.  The current view
    /// page model can be responsive to that message.
    /// </summary>
    public class ModelUpdatedMessage<TModel>
    {
        /// <summary>
        /// Model is fixed at construction. Each TModel gives a distinct message type.
        /// </summary>
        public TModel Model { get; }

        public ModelUpdatedMessage(TModel model)
        {
            Model = model;
        }
    }
}
