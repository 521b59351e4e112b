/*
 * Runs deferred initialization when a tab becomes current. It walks through nested NavigationPages
 * to the page actually shown, then collects that page and its BindingContext if they implement
 * ILazyInitializeAsync. Items are ordered by LoadPriority, and each Uninitialized one is moved to
 * Initializing and has InitializeAsync started. When that call finishes, the state becomes
 * Initialized or InitializedWithError. If InitializeAsync returns false, the item falls back to
 * Uninitialized so that a later tab visit retries it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Pages;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Behaviors
{
    public class TabbedPageLazyPagesBehavior : BaseMultiPageCurrentPageChangedBehavior<Page>, IEnableLogger
    {
        /// <summary>
        /// The method is async void, so an exception escaping it could not reach any caller. Every
        /// failure is therefore caught and logged here.
        /// </summary>
        protected override async void OnCurrentPageChanged(object sender, EventArgs e)
        {
            if (AssociatedObject?.CurrentPage == null)
            {
                return;
            }

            try
            {
                var currentPage = GetCurrentPage(AssociatedObject.CurrentPage);
                await InvokeLazyInitializeAsync(currentPage);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Error initializing new page.");
            }
        }

        /// <summary>
        /// Recursion handles NavigationPages nested inside each other. A NavigationPage whose
        /// CurrentPage is another NavigationPage resolves to that inner page's current page.
        /// </summary>
        private Page GetCurrentPage(Page page)
        {
            if(page is NavigationPage nav)
            {
                return GetCurrentPage(nav.CurrentPage);
            }

            return page;
        }

        private async Task InvokeLazyInitializeAsync(Page? page)
        {
            var pageLazy = page as ILazyInitializeAsync;
            var contextLazy = page?.BindingContext as ILazyInitializeAsync;
            var lazyItems = new List<ILazyInitializeAsync>();

            if (pageLazy != null)
            {
                lazyItems.Add(pageLazy);
            }

            if (contextLazy != null)
            {
                lazyItems.Add(contextLazy);
            }

            if(lazyItems.Count > 1)
            {
                // A higher LoadPriority only starts first. Every item is started before any is
                // awaited, so their loads can overlap.
                lazyItems = lazyItems.OrderByDescending(a => a.LoadPriority).ToList();
            }

            var tasks = new Task[lazyItems.Count];
            for (int i = 0; i < lazyItems.Count; i++)
            {
                var lazy = lazyItems[i];
                // Only the call that starts a load records its outcome.
                var startsLoad = lazy.LazyInitializeState == LazyInitializeState.Uninitialized;
                // startsLoad is read before InvokeLazyInitialize moves the state to Initializing.
                // ContinueWith with an async lambda yields a nested task, and Unwrap lets WhenAll
                // wait for the state update as well.
                tasks[i] = InvokeLazyInitialize(lazy)
                                .ContinueWith(async t =>
                                {
                                    if (startsLoad)
                                    {
                                        await AsynchronousLazyInitializeContinuationAsync(t, lazy);
                                    }
                                })
                                .Unwrap();
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Awaiting t rethrows any exception from InitializeAsync. That outcome is then recorded as
        /// InitializedWithError, which the transition rules allow from Initializing.
        /// </summary>
        private async Task AsynchronousLazyInitializeContinuationAsync(Task t, ILazyInitializeAsync? lazy)
        {
            try
            {
                await t;
                // Uninitialized here means InitializeAsync returned false and may be retried.
                if (lazy?.LazyInitializeState != LazyInitializeState.Uninitialized)
                {
                    SetLazyInitializeState(lazy, LazyInitializeState.Initialized);
                }
            }
            catch
            {
                SetLazyInitializeState(lazy, LazyInitializeState.InitializedWithError);
            }
        }

        /// <summary>
        /// When invalidStateChange is true, the new state is written. From Uninitialized or an
        /// unknown value, any state is accepted. From Initializing, any state except Uninitialized
        /// is accepted. Initialized and InitializedWithError are final, so for example a request to
        /// move from Initialized to Initializing is ignored.
        /// </summary>
        private void SetLazyInitializeState(ILazyInitializeAsync? lazy, LazyInitializeState newState)
        {
            if (lazy == null)
            {
                return;
            }

            bool invalidStateChange = true;
            switch (lazy.LazyInitializeState)
            {
                case LazyInitializeState.Uninitialized:
                default:
                    break;
                case LazyInitializeState.Initializing:
                    invalidStateChange = newState != LazyInitializeState.Uninitialized;
                    break;
                case LazyInitializeState.Initialized:
                case LazyInitializeState.InitializedWithError:
                    invalidStateChange = false;
                    break;
            }

            if (invalidStateChange)
            {
                lazy.LazyInitializeState = newState;
            }
        }

        private async Task InvokeLazyInitialize(ILazyInitializeAsync? lazy)
        {
            // Items that are already loading or finished are skipped, so returning to a tab while
            // its load is in progress does not start a second load.
            if (lazy == null || lazy.LazyInitializeState != LazyInitializeState.Uninitialized)
            {
                return;
            }

            SetLazyInitializeState(lazy, LazyInitializeState.Initializing);
            if(!await lazy.InitializeAsync())
            {
                // This assigns the state directly because SetLazyInitializeState refuses to move
                // from Initializing back to Uninitialized.
                lazy.LazyInitializeState = LazyInitializeState.Uninitialized;
            }
        }
    }
}
