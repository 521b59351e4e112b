/*
 * Shows the vehicles list as the drawer and the main tabs as the detail. The drawer closes when a
 * vehicle is picked or the tab changes, and it is forced shut when the page model hides the
 * vehicles button. The constructor registers the tab page in the container as the root navigation
 * before wiring events. Each open or close is sent as an analytics message and decides whether
 * swiping is allowed.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class MainDrawerPage : MasterDetailPage
	{
		bool lockDownOnIsPresentedChanged = false;

		MainDrawerPageModel pageModel;
		/// <summary>
		/// These field initializers run before the constructor body, so both pages already exist
		/// when they are registered and assigned as Master and Detail.
		/// </summary>
		TabbedPage mainTabPage = PageModelBase.ResolveToPage<MainTabsPageModel>() as TabbedPage;
		VehiclesListPage mainListPage = PageModelBase.ResolveToPage<VehiclesListPageModel>() as VehiclesListPage;

		public MainDrawerPage(MainDrawerPageModel pageModel)
		{
			TinyIoC.TinyIoCContainer.Current.Register<IRootNavigation>(mainTabPage as IRootNavigation);
			this.pageModel = pageModel;

			Master = mainListPage;

			Master.Icon = "Hamburger.png";
			Master.Title = string.Empty;

			IsGestureEnabled = false;
			lockDownOnIsPresentedChanged = false;
			IsPresentedChanged += OnIsPresentedChanged;

			mainTabPage.BackgroundColor = ColorPalette.PrimaryAppColor;
			Detail = mainTabPage;

			mainListPage.VehicleSelected += SetIsPresentedFalse;

			pageModel.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == nameof(pageModel.ShowVehiclesButton))
				{
					ForceLayout();
				}
			};

			mainTabPage.CurrentPageChanged += SetIsPresentedFalse;
		}

		public void SetIsPresentedFalse(object sender, EventArgs e)
		{
			IsPresented = false;
		}

		public void DisableSwipeGesture() => IsGestureEnabled = false;

		public void EnableSwipeGesture() => IsGestureEnabled = IsPresented;

		public override bool ShouldShowToolbarButton()
		{
			return pageModel.ShowVehiclesButton;
		}

		bool ValidatePageStack(Page page, out NavigationPage navPage)
		{
			var tabbedPage = page as MainTabsPage;
			var isValid = true;

			if (tabbedPage == null)
			{
				isValid = false;
			}

			navPage = tabbedPage?.CurrentPage as NavigationPage;
			if (navPage == null)
			{
				isValid = false;
			}
			return isValid;
		}

		async void OnIsPresentedChanged(object sender, EventArgs e)
		{
			// The flag stays set for 250 ms through ResetLockDown. While it is set, this handler
			// ignores further events, including the one raised by its own IsPresented = false and
			// any rapid toggles.
			if (lockDownOnIsPresentedChanged)
				return;

			lockDownOnIsPresentedChanged = true;

			if (!pageModel.ShowVehiclesButton)
			{
				IsPresented = false;
			}
			MessagingCenter.Send(new AnalyticsTrackedMessage(this, $"Vehicle List Paged {(IsPresented ? "Opened" : "Closed")}"), string.Empty);

			// Swiping is enabled only while the drawer is open, so the drawer can be swiped shut
			// but not swiped open.
			IsGestureEnabled = IsPresented;
			await ResetLockDown();
		}

		async Task ResetLockDown()
		{
			await Task.Delay(250);
			lockDownOnIsPresentedChanged = false;
		}
	}
}
