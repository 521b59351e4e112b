/*
 * Stack-style navigation for top drawer view models: push, pop, clear and a CanGoBack check.
 */
namespace DalleVik.Portable.PageModels
{
    public interface ITopDrawerNavigationService
    {
        bool CanGoBack { get; }

        void Clear();

        TopDrawerViewModel Pop();

        void Push(TopDrawerViewModel viewModel);
    }
}
