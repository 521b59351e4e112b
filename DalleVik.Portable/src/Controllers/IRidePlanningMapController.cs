/*
 * Adds a CleanUp step to the shared map controller contract for ride planning.
 */
namespace DalleVik.Portable.Controllers
{
    public interface IRidePlanningMapController : IMapController
    {
        void CleanUp();
    }
}
