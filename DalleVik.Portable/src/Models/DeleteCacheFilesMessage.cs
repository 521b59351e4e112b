/*
 * Declares a class with only an empty constructor, so it carries no data.
 */
namespace DalleVik.Portable.Models
{
    public  class DeleteCacheFilesMessage
    {
        public DeleteCacheFilesMessage()
        {
        }
    }
}
