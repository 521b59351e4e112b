/*
 * Lets a page react when the application resumes or goes to sleep.
 */
namespace DalleVik.Portable.Pages
{
    public interface IApplicationLifeCycleAware
    {
        void OnResume();

        void OnSleep();
    }
}
