using DalleVik.Portable.Models;

namespace DalleVik.Portable.Storage
{
    public interface IEventRepository : IRepository<Event>
    {
    }
}
