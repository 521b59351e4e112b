/*
 * Carries one entity of any ModelBase subtype, fixed at construction and read-only after.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class EditMapEntityMessage<T> where T : ModelBase
    {
        public EditMapEntityMessage(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; private set; }
    }
}
