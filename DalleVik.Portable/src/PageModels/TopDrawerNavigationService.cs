/*
 * Records a history of top drawer view models as a last-in, first-out stack, so going back returns
 * the most recently pushed drawer.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.PageModels
{
    public class TopDrawerNavigationService : ITopDrawerNavigationService
    {
        private Stack<TopDrawerViewModel> topDrawerNavigationStack = new Stack<TopDrawerViewModel>();

        public bool CanGoBack
        {
            get => topDrawerNavigationStack.Count > 0;
        }

        public void Push(TopDrawerViewModel viewModel)
        {
            topDrawerNavigationStack.Push(viewModel);
        }

        /// <summary>
        /// Stack.Pop throws InvalidOperationException when the stack is empty, so callers check
        /// CanGoBack first.
        /// </summary>
        public TopDrawerViewModel Pop()
        {
            return topDrawerNavigationStack.Pop();
        }

        public void Clear()
        {
            topDrawerNavigationStack.Clear();
        }
    }

}
