/*
 * Lets shared code ask the platform to exit the application.
 */
namespace DalleVik.Portable.Services
{
    public interface ILifecycleService
    {
        void ExitApplication();
    }
}
