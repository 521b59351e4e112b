/*
 * Single entry point for asking the user to rate the app.
 */
namespace DalleVik.Portable.Services
{
    public interface IAppRatingService
    {
        void RateApp();
    }
}
