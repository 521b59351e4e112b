/*
 * Runs page navigation over a root navigation object and a popup stack, resolving each page from
 * its page-model type and calling that model's lifecycle hooks around each push or pop. Going
 * forward calls OnNavigatingTo, pushes the page, then calls OnLoading; going back calls OnClosing
 * on the pages that leave and OnNavigatingBackTo on the page revealed, before the stack is popped.
 * The current and previous models are found by checking the modal stack first, looking inside a
 * modal NavigationPage, and falling back to the main stack. Type-based overloads reach the generic
 * methods through cached reflection.
 */
using Rg.Plugins.Popup.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using Xamarin.Forms;
using Xamarin.Essentials;
using Splat;

namespace DalleVik.Portable.Services
{
    public class NavigationService : INavigationService
	{
		private readonly IPageResolver pageResolver;
		private readonly IRootNavigation rootNavigation;
		private readonly IPopupNavigation popupNavigation;
		private bool hasActionsToDismiss;
		/// <summary>
		/// Cached MethodInfo for the generic NavigateTo&lt;TPageModel&gt;(object), filled on first
		/// use of the Type-based overload; the next field does the same for NavigateToModal.
		/// </summary>
		MethodInfo navigateToAsyncMethodTypeInfo;
		MethodInfo navigateToModalAsyncMethodTypeInfo;

		public bool HasActionsToDismiss
		{
			get => hasActionsToDismiss;
			set => hasActionsToDismiss = value;
		}

		/// <summary>
		/// Both events start with an empty handler, so they can be raised without a null check.
		/// </summary>
		public event EventHandler<PageBase.DisplayPopupRequestedEventArgs> DisplayPopupEvent = (_, __) => { };
        public event EventHandler<PageBase.DisplayOverlayEventArgs> DisplayOverlayEvent = (_, __) => { };

        public NavigationService(IPageResolver pageResolver, IRootNavigation rootNavigation, IPopupNavigation popupNavigation)
		{
			this.pageResolver = pageResolver;
			this.rootNavigation = rootNavigation;
			this.popupNavigation = popupNavigation;
		}

		/// <summary>
		/// Returns a copy of the stack inside the page the root currently displays, so callers may
		/// enumerate it while navigation changes.
		/// </summary>
		public List<Page> GetCurrentNavigationStack() => rootNavigation.DisplayedPage.Navigation.NavigationStack.ToList();

		public async Task NavigateToExternalUri(string uri)
		{
			if (!uri.StartsWith("http://", StringComparison.InvariantCulture) &&
				!uri.StartsWith("https://", StringComparison.InvariantCulture) &&
				!uri.StartsWith("tel:", StringComparison.InvariantCulture) &&
				!uri.StartsWith("geo:", StringComparison.InvariantCulture))
				uri = "http://" + uri;

			await NavigateToExternalUri(new Uri(uri));
		}

		public async Task NavigateToExternalUri(Uri uri)
		{
			// Errors from the browser or launcher are swallowed, so the returned task completes
			// normally either way.
			try
			{
				// https also starts with http, so both web schemes open in the system-preferred
				// browser; other schemes such as tel: or geo: go to the launcher only when
				// something can handle them.
				if (uri.Scheme.StartsWith("http"))
				{
					await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
					return;
				}

				if (await Launcher.CanOpenAsync(uri))
					await Launcher.OpenAsync(uri);
			}
			catch
			{
				// Fail silently...
			}
		}

		public Task<INavigationResult> NavigateTo(Type pageModelType, object parameter = null)
		{
			if (!typeof(PageModelBase).IsAssignableFrom(pageModelType))
				throw new ArgumentException("The type " + pageModelType.FullName + " is not assignable from " + typeof(PageModelBase).FullName);

			// Generic arity 1 with a single object parameter selects
			// NavigateTo<TPageModel>(object), not this non-generic overload.
			if (navigateToAsyncMethodTypeInfo == null)
				navigateToAsyncMethodTypeInfo = GetType().GetMethod(nameof(NavigateTo), 1, new[] { typeof(object) });

			// Throw exception in case the method is not found.
			if (navigateToAsyncMethodTypeInfo == null)
			{
				throw new InvalidOperationException("navigateToAsyncMethodTypeInfo is null!");
			}

			// Closing the method over the given type turns, for example, NavigateTo(typeof(X), p)
			// into NavigateTo<X>(p).
			return (Task<INavigationResult>)navigateToAsyncMethodTypeInfo
				.MakeGenericMethod(pageModelType)
				.Invoke(this, new[] { parameter });
		}

		public Task<INavigationResult> NavigateToModal(Type pageModelType, object parameter = null, bool requireNavigation = false)
		{
			if (!typeof(PageModelBase).IsAssignableFrom(pageModelType))
				throw new ArgumentException("The type " + pageModelType.FullName + " is not assignable from " + typeof(PageModelBase).FullName);

			// Arity 1 with (object, bool, bool) selects NavigateToModal<TPageModel>(object, bool, bool), not
			// the (bool) overload.
			if (navigateToModalAsyncMethodTypeInfo == null)
				navigateToModalAsyncMethodTypeInfo = GetType().GetMethod(nameof(NavigateToModal), 1, new[] { typeof(object), typeof(bool), typeof(bool) });

			// Throw exception in case the method is not found.
			if (navigateToModalAsyncMethodTypeInfo == null)
			{
				throw new InvalidOperationException("navigateToModalAsyncMethodTypeInfo is null!");
			}

			// animated is passed as true, so the Type-based modal navigation always animates.
			return (Task<INavigationResult>)navigateToModalAsyncMethodTypeInfo
				.MakeGenericMethod(pageModelType)
				.Invoke(this, new object[] { parameter, requireNavigation, true });
		}

		public async Task<INavigationResult> NavigateTo<TPageModel>(object parameter = null)
			where TPageModel : PageModelBase
		{
			// The resolver returns the page with its model as BindingContext; the cast assumes
			// that model is a TPageModel.
			var page = pageResolver.ResolveToPage<TPageModel>();
			var pageModel = (TPageModel)page.BindingContext;
			// Because the method is async, this exception faults the returned task instead of
			// producing a failed NavigationResult.
			if (!(page is INavigablePage))
			{
				throw new ArgumentException(page.GetType().Name + " must implement INavigablePage.");
			}

			UsageLoggerService.Log("NavigateTo " + typeof(TPageModel).Name);
			
			try
			{
				// The same parameter reaches OnNavigatingTo before the page is pushed and
				// OnLoading after, so a model can prepare state before it is shown.
				await pageModel.OnNavigatingTo(parameter);
				await rootNavigation.PushPageAsync(page, pageModel);
				await pageModel.OnLoading(parameter);
			}
			catch (AggregateException e)
			{
				// An AggregateException has each inner exception logged before the failed result
				// is returned; any other exception gets one log entry.
				HandleAggregateException(e, typeof(TPageModel));
				return new NavigationResult
				{
					Success = false,
					Exception = e
				};
			}
			catch (Exception e)
			{
				LogHost.Default.Error(e, $"{typeof(TPageModel).Name} failed OnNavigatedTo with {e.Message ?? "[NO MESSAGE]"}");
				return new NavigationResult
				{
					Success = false,
					Exception = e
				};
			}

			// PageInstanceId lets callers identify this page instance later, for example with
			// IsShowingPopup.
			return new NavigationResult()
			{
				PageInstanceId = pageModel.PageInstanceId
			};
		}

		public Task<INavigationResult> NavigateToModal<TPageModel>(bool requireNavigation = false)
			where TPageModel : PageModelBase
		{
			return this.NavigateToModal<TPageModel>(null, requireNavigation);
		}

		public async Task<INavigationResult> NavigateToModal<TPageModel>(object parameter, bool requireNavigation = false, bool animated = true)
			where TPageModel : PageModelBase
		{
			var page = pageResolver.ResolveToPage<TPageModel>();
			var pageModel = (TPageModel)page.BindingContext;
			if (!(page is INavigablePage))
			{
				throw new ArgumentException(page.GetType().Name + " must implement INavigablePage.");
			}

			UsageLoggerService.Log("NavigateToModal " + pageModel.GetType().Name);

			try
			{
				await pageModel.OnNavigatingTo(parameter);
				await rootNavigation.PushModalPageAsync(page, pageModel, requireNavigation, animated);
				await pageModel.OnLoading(parameter);
				return new NavigationResult
				{
					PageInstanceId = pageModel.PageInstanceId
				};
			}
			catch (AggregateException e)
			{
				HandleAggregateException(e, typeof(TPageModel));
				return new NavigationResult
				{
					Success = false,
					Exception = e
				};
			}
			catch (Exception e)
			{
				LogHost.Default.Error(e, $"{typeof(TPageModel).Name} failed OnNavigatedTo with {e.Message ?? "[NO MESSAGE]"}");
				return new NavigationResult
				{
					Success = false,
					Exception = e
				};
			}
		}

		public async Task PopToPageAsync<TPage>(bool withTabSwitching = false)
			where TPage : ContentPage
		{
			// Only the current page model's OnClosing is called here before the root pops back to
			// a TPage.
			var currentPageModel = GetLastPageModel();
			await currentPageModel.OnClosing();
			await rootNavigation.PopToPageAsync<TPage>(withTabSwitching);
		}

		public async Task<INavigationResult> NavigateToPopup<TPageModel>(object parameter = null) where TPageModel : PageModelBase
		{
			try
			{
				// Resolution sits inside the try here, so unlike NavigateTo a failure to resolve
				// also returns a failed result.
				var page = pageResolver.ResolveToPopupPage<TPageModel>();
				var pageModel = (TPageModel)page.BindingContext;
                await pageModel.OnNavigatingTo(parameter);
				await popupNavigation.PushAsync(page);
				await pageModel.OnLoading(parameter);
				return new NavigationResult
				{
					PageInstanceId = pageModel.PageInstanceId
				};
			}
			catch (AggregateException e)
			{
				HandleAggregateException(e, typeof(TPageModel));
				return new NavigationResult
				{
					Success = false,
					Exception = e
				};
			}
			catch (Exception e)
			{
				return new NavigationResult
				{
					Success = false,
					Exception = e
				};
			}
		}

		public async Task<INavigationResult> PopPopupAsync(object parameter = null)
		{
			try
			{
				// Popups sit outside the root stacks, so the closing model comes from the last
				// PopupStack entry while the model notified comes from the root stacks; with no
				// popup shown the closing model is null and the OnClosing call throws, returning a
				// failed result.
				var pageModelBase = (PageModelBase)popupNavigation.PopupStack.LastOrDefault()?.BindingContext;
				var currentPageModel = GetLastPageModel();
                await pageModelBase.OnClosing();
				await currentPageModel.OnNavigatingBackTo(parameter);
				// The hooks run before PopAsync, so a throwing hook leaves the popup displayed.
				await popupNavigation.PopAsync();
			}
			catch (Exception e)
            {
                return new NavigationResult
                {
                    Success = false,
					Exception = e
				};
			}

            return new NavigationResult();
		}

		public bool IsShowingPopup(Guid pageInstanceId)
		{
			// With an empty PopupStack this returns false; otherwise it compares the first entry's
			// model instance id.
			var topPopup = popupNavigation.PopupStack.FirstOrDefault();
			return topPopup != null && ((PageModelBase)topPopup.BindingContext).PageInstanceId == pageInstanceId;
		}

		public async Task GoBack(object parameter = null, bool commandBypassed = false, bool animated = true)
		{
			var currentPageModel = GetLastPageModel();
			await currentPageModel.OnClosing();
			// The previous model must be found before popping, while the stacks still hold the
			// current page.
			var previousPageModel = GetPreviousPageModel();
			// Null when the current stack holds a single page, so nothing gets OnNavigatingBackTo.
			if (previousPageModel != null)
				await previousPageModel.OnNavigatingBackTo(parameter);

			// With commandBypassed the pop is left to HandleOSBackNavigation instead of
			// PopPageAsync, and animated is not used.
			if (!commandBypassed)
				await rootNavigation.PopPageAsync(animated);
			else
				rootNavigation.HandleOSBackNavigation();
		}

		public async Task PopToRootAsync(bool animate = true)
		{
			// Casting to the interface selects the (object, bool) overload with a null parameter
			// rather than calling this overload again.
			await (this as INavigationService).PopToRootAsync(null, animate);
		}

		public async Task PopToRootAsync(object param, bool animate = true)
		{
			var navStack = rootNavigation.NavigationStack;
			var rootPage = navStack.First();

			// Pages are closed from the top down; the root page is skipped because it stays and
			// receives OnNavigatingBackTo instead.
			var childPages = navStack.Reverse();

			foreach (var childPage in childPages)
			{
				if (childPage != rootPage)
					await CallOnClosing(childPage);
			}

			var rootPageModel = (PageModelBase)rootPage.BindingContext;
			await rootPageModel.OnNavigatingBackTo(param);
			await rootNavigation.PopToRootAsync(animate);
		}

		public async Task PopModal(object parameter = null, bool animate = true)
		{
			// CallOnClosing also closes each page inside the modal when it is a NavigationPage.
			Page displayedModal = rootNavigation.ModalStack.LastOrDefault();
			if (displayedModal != null)
			{
				await CallOnClosing(displayedModal);
			}

			PageModelBase modalPageModel = null;
			// The revealed model belongs to the modal just below the top, e.g. index 1 when three
			// modals are shown; with one modal or none it is the top of the main stack, and when
			// that is empty nothing is notified.
			if (rootNavigation.ModalStack.Count > 1)
				modalPageModel = (PageModelBase)rootNavigation.ModalStack[rootNavigation.ModalStack.Count - 2].BindingContext;
			else if (rootNavigation.NavigationStack.Any())
				modalPageModel = (PageModelBase)rootNavigation.NavigationStack.Last().BindingContext;
			if (modalPageModel != null)
				await modalPageModel.OnNavigatingBackTo(parameter);

			await rootNavigation.PopModalAsync(animate);
		}

		public bool CurrentPageWillExitOnBack()
		{
			var mainPage = App.Current.MainPage;

			bool exitOnBack = false;

			// True only when the root is a MainTabsPage with no modals and at most one page, both
			// on the root and inside the displayed tab; a null stack makes its comparison false.
			if (rootNavigation is MainTabsPage)
			{
				if (rootNavigation.ModalStack?.Count <= 0 &&
				rootNavigation.NavigationStack?.Count <= 1 &&
				rootNavigation.DisplayedPage.Navigation.ModalStack?.Count <= 0 &&
				rootNavigation.DisplayedPage.Navigation.NavigationStack?.Count <= 1)
				{
					exitOnBack = true;
				}
			}


			return exitOnBack;
		}

		public async Task<INavigationResult> GoBackTo<TPageModel>(object parameter = null, bool commandBypassed = false) where TPageModel : PageModelBase
		{
			// Any failure, including a missing target, an empty tab stack or a throwing hook, is
			// returned as a failed result.
			try
			{
				Page currentTabNav = this.rootNavigation.DisplayedPage;
				Page currentDisplayedPage = this.rootNavigation.NavigationStack.LastOrDefault();
				var isModal = this.rootNavigation.ModalStack.Count > 0;
				// The displayed tab's stack is searched from the top, skipping the current page,
				// and pages passed before a TPageModel page are collected for removal; e.g. for
				// [A, B, C, D] looking for B, the reversed list [D, C, B, A] drops D, collects C
				// and stops at B.
				var currentTabNavStack = currentTabNav.Navigation.NavigationStack.ToList();
				currentTabNavStack.Reverse();
				currentTabNavStack.RemoveAt(0);
				Page goBackTo = null;
				var toRemove = new List<Page>();
				var tabNavToRemove = new List<Page>();
				foreach (Page page in currentTabNavStack)
				{
					if ((page.BindingContext != null) && (page.BindingContext is TPageModel))
					{
						goBackTo = page;
						break;
					}
					else
					{
						toRemove.Add(page);
					}
				}

				// Only when a modal is shown and the tab has no match is the stack of the root's
				// last page searched; there the top page is not skipped and is collected too.
				if (goBackTo == null && isModal)
				{
					var currentDisplayedPageStack = currentDisplayedPage.Navigation.NavigationStack.ToList();
					currentDisplayedPageStack.Reverse();
					foreach (Page page in currentDisplayedPageStack)
					{
						if ((page.BindingContext != null) && (page.BindingContext is TPageModel))
						{
							goBackTo = page;
							break;
						}
						else
						{
							tabNavToRemove.Add(page);
						}
					}
				}

				if (goBackTo == null)
				{
					throw new PageNotFoundNavException(typeof(TPageModel));
				}

				// Pages are removed from their stacks before any hook runs, so OnClosing reaches
				// models whose pages are already gone.
				foreach (Page page in toRemove)
				{
					this.rootNavigation.DisplayedPage.Navigation.RemovePage(page);
				}

				foreach (Page page in tabNavToRemove)
				{
					currentDisplayedPage.Navigation.RemovePage(page);
				}


				// OnClosing goes first to the displayed tab page's own model, then to the removed
				// pages in the order collected, top down.
				var currentTabPageModel = this.rootNavigation.DisplayedPage.BindingContext as PageModelBase;
				if (currentTabPageModel != null)
				{
					await currentTabPageModel.OnClosing();
				}

				foreach (Page page in toRemove)
				{
					var currentPageModel = page.BindingContext as PageModelBase;
					if (currentPageModel != null)
					{
						await currentPageModel.OnClosing();
					}
				}

				foreach (Page page in tabNavToRemove)
				{
					var currentPageModel = page.BindingContext as PageModelBase;
					if (currentPageModel != null)
					{
						await currentPageModel.OnClosing();
					}
				}

				// The target gets OnNavigatingBackTo last, just before the final pop.
				var previousPageModel = goBackTo.BindingContext as PageModelBase;
				if (previousPageModel != null)
				{
					await previousPageModel.OnNavigatingBackTo(parameter);
				}

				if (!commandBypassed)
					await rootNavigation.PopPageAsync();
				else
					rootNavigation.HandleOSBackNavigation();
				return new NavigationResult()
				{
				};
			}
			catch (Exception exc)
			{
				return new NavigationResult
				{
					Success = false,
					Exception = exc
				};
			}
		}
		

		public bool IsCurrentPageModel(Type currentPageModelType)
		{
			// Compares exact runtime types, so a subclass of the given type does not match.
			return GetLastPageModel().GetType() == currentPageModelType;
		}

		/// <summary>
		/// Finds the model of the page revealed once the current page closes, using the given
		/// navigation or, by default, the root; without modals, or in the nested call, it is the
		/// second-to-last page of the stack, or null on a one-page stack.
		/// </summary>
		private PageModelBase GetPreviousPageModel(INavigation formsNavigation = null, bool isNestedModal = false)
		{
			IReadOnlyList<Page> modalStack = null;
			IReadOnlyList<Page> navStack = null;
			if (formsNavigation != null)
			{
				modalStack = formsNavigation.ModalStack;
				navStack = formsNavigation.NavigationStack;
			}
			else
			{
				modalStack = rootNavigation.ModalStack;
				navStack = rootNavigation.NavigationStack;
			}

			PageModelBase previousPageModel = null;
			// The nested call passes true so it reads only the NavigationPage's own navigation
			// stack.
			if (!isNestedModal && modalStack.Count > 0)
			{
				if (modalStack.Last() is NavigationPage displayedModalNavigationPage)
				{
					// E.g. main stack [A] and modals [M, N], with N a NavigationPage holding [P,
					// Q]: the nested call returns P; if N held only [Q] it returns null and M's
					// model is used instead.
					previousPageModel = GetPreviousPageModel(displayedModalNavigationPage.Navigation, true);
					if (previousPageModel == null)
					{
						var modalStackIndex = modalStack.Count - 2;
						if (modalStackIndex < 0)
						{
							// With a single modal the previous page is the top of the main stack.
							previousPageModel = (PageModelBase)navStack.Last().BindingContext;
						}
						else
						{
							var previousModalEntry = modalStack[modalStackIndex];
							if (previousModalEntry is NavigationPage previousModalEntryNavPage)
							{
								// A NavigationPage modal below contributes the model of its top
								// page.
								previousPageModel = (PageModelBase)previousModalEntryNavPage.Navigation.NavigationStack.Last().BindingContext;
							}
							else
							{
								previousPageModel = (PageModelBase)previousModalEntry.BindingContext;
							}
						}
					}
				}
				else
				{
					var modalStackIndex = modalStack.Count - 2;
					if (modalStackIndex < 0)
					{
						previousPageModel = (PageModelBase)navStack.Last().BindingContext;
					}
					else
					{
						var previousModalEntry = modalStack[modalStackIndex];
						if (previousModalEntry is NavigationPage previousModalEntryNavPage)
						{
							previousPageModel = (PageModelBase)previousModalEntryNavPage.Navigation.NavigationStack.Last().BindingContext;
						}
						else
						{
							previousPageModel = (PageModelBase)previousModalEntry.BindingContext;
						}
					}
				}
			}
			else
			{
				var navStackIndex = navStack.Count - 2;
				if (navStackIndex < 0)
				{
					//No previous page, don't bother with OnNavigatingBackTo
					previousPageModel = null;
				}
				else
				{
					previousPageModel = (PageModelBase)navStack[navStackIndex].BindingContext;
				}
			}

			return previousPageModel;
		}

		/// <summary>
		/// The current model is the top of the topmost modal, looking inside it when it is a
		/// NavigationPage, or else the top of the main stack; Last throws when that stack is empty.
		/// </summary>
		PageModelBase GetLastPageModel(INavigation formsNavigation = null)
		{
			IReadOnlyList<Page> modalStack = null;
			IReadOnlyList<Page> navStack = null;
			if (formsNavigation != null)
			{
				modalStack = formsNavigation.ModalStack;
				navStack = formsNavigation.NavigationStack;
			}
			else
			{
				modalStack = rootNavigation.ModalStack;
				navStack = rootNavigation.NavigationStack;
			}

			if (modalStack.Count > 0)
			{
				var displayedModal = modalStack.Last();
				if (displayedModal is NavigationPage displayedNavPage)
				{
					return (PageModelBase)displayedNavPage.Navigation.NavigationStack.Last().BindingContext;
				}
				else
				{
					return (PageModelBase)displayedModal.BindingContext;
				}
			}
			else
			{
				return (PageModelBase)navStack.Last().BindingContext;
			}
		}

		/// <summary>
		/// For a NavigationPage, closes each page in its stack from the top down, recursing into
		/// nested NavigationPages that hold pages and calling CleanUp on PageBase pages; the page
		/// passed in then gets OnClosing unless its exact type is NavigationPage, and gets no
		/// CleanUp here.
		/// </summary>
		async Task CallOnClosing(Page page)
		{
			var childPages = page is NavigationPage ? new List<Page>(page.Navigation.NavigationStack.Reverse()) : new List<Page>();
			foreach (var childPage in childPages)
			{
				if (childPage != page)
				{
					if (childPage is NavigationPage navPage && navPage.Navigation.NavigationStack.Any())
					{
						await CallOnClosing(childPage);
					}
					else
					{
						var pageModel = (PageModelBase)childPage.BindingContext;
						await pageModel.OnClosing();

						if (childPage is PageBase render)
							render.CleanUp();
					}
				}
			}

			if (page.GetType() != typeof(NavigationPage))
			{
				var pageModel = (PageModelBase)page.BindingContext;
				await pageModel.OnClosing();
			}
		}

		/// <summary>
		/// Logs each inner exception, then the flattened exception, then a DalleVikException
		/// wrapping the original with the page model name attached as a property.
		/// </summary>
		void HandleAggregateException(AggregateException aggregateException, Type type)
		{
			try
			{
				foreach (var exception in aggregateException.InnerExceptions)
				{
					LogHost.Default.Error(exception, $"{type.Name} failed OnNavigatedTo with {exception.Message ?? "[NO MESSAGE]"}");
				}
			}
			catch (Exception)
			{
				// A failure while logging the inner exceptions breaks into an attached debugger,
				// and the remaining logging still runs.
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
			}

			var flattenedException = aggregateException.Flatten();
			LogHost.Default.Error(flattenedException, $"OnNavigatedTo exception");

			var logException = new DalleVikException($"{aggregateException.Message.TrimEnd('.')} on navigated to {type.Name}", aggregateException,
				null, new List<KeyValuePair<string, string>>
				{
					new KeyValuePair<string, string>("Page Model", type.Name),
				});
			LogHost.Default.Error(logException, $"OnNavigatedTo exception in {type?.Name}");
		}
	}
}
