/*
 * Customizes the Android toolbar of every Xamarin.Forms NavigationPage, which the assembly
 * attribute points at this renderer. On the first title text view it sets the font size and bold
 * face. It switches the toolbar background between a logo drawable and a plain color, blanking and
 * later restoring the page title to match. It sets the back button icon and its click command from
 * pages that implement INavigationPageConfig, and hides or restores the navigation icon when
 * HasNavigationBar changes. It also copies the current page's bottom tab bar visibility onto the
 * navigation page. Changes ask the toolbar to lay out again and set hasRequestedLayout, and
 * OnLayout then applies the background and back button.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.Widget;
using Android.Views;
using Android.Widget;
using DalleVik.Portable;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(DalleVik.Droid.CustomNavRenderer))]

namespace DalleVik.Droid
{
	/// <summary>
	/// The native nav bar renderers share the top bar, which we are running content within.
	/// </summary>
	public class CustomNavRenderer : NavigationPageRenderer
	{
		/// <summary>
		/// The logo state last applied: OnLayout reads it to choose the background, and
		/// SetShouldShowLogo compares the page's ShowLogo against it so each switch happens once.
		/// </summary>
		private bool shouldShowLogo = false;
		/// <summary>
		/// The title blanked while the logo shows, kept with its page so a restore only reuses it
		/// for that same page.
		/// </summary>
		private string originalPageTitle;
		private Page originalTitlePage;
		/// <summary>
		/// Set whenever this renderer asks the toolbar to lay out again, so OnLayout reapplies its
		/// work even when the bounds did not change; every OnLayout clears it.
		/// </summary>
		private bool hasRequestedLayout = false;
		private Toolbar toolbar;
		private Page currentPage;
		/// <summary>
		/// The icon taken off while the navigation bar is hidden, kept so it can be put back.
		/// </summary>
		private Drawable navIconLocalReference;

		protected Page CurrentPage
		{
			get { return currentPage; }
			set
			{
				// Assigning the same page returns early, so the handler is never attached twice to
				// one page.
				if (currentPage == value)
				{
					return;
				}

				if (currentPage != null)
				{
					// Detaching from the old page first means only the current page's changes
					// reach CurrentPage_PropertyChanged.
					currentPage.PropertyChanged -= this.CurrentPage_PropertyChanged;
				}

				currentPage = value;
				if (currentPage != null)
				{
					if (this.Element != null)
					{
						var isVisible = currentPage.GetIsBottomTabBarVisible();
						this.Element.SetIsBottomTabBarVisible(isVisible);
					}

					currentPage.PropertyChanged += this.CurrentPage_PropertyChanged;
				}
			}
		}

		public CustomNavRenderer(Android.Content.Context context) : base(context)
		{
		}

		public override void OnViewAdded(Android.Views.View child)
		{
			base.OnViewAdded(child);
			// An exact type match, so subclasses of Toolbar are not picked up here.
			if (child.GetType() == typeof(Toolbar))
			{
				toolbar = (Toolbar)child;
				toolbar.ChildViewAdded += Toolbar_ChildViewAdded;
			}
		}

		void Toolbar_ChildViewAdded(object sender, ChildViewAddedEventArgs e)
		{
			// The first AppCompatTextView added is styled as the title; the handler then detaches,
			// so later text views keep their own style.
			if (e.Child.GetType() == typeof(AppCompatTextView))
			{
				TextView navText = (AppCompatTextView)e.Child;
				navText.TextSize = (float)FontHelper.NavBarTitleText;

				navText.Typeface = Typeface.DefaultBold;

				toolbar.ChildViewAdded -= Toolbar_ChildViewAdded;
			}
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			try
			{
				base.OnLayout(changed, l, t, r, b);

				// Runs on a real layout change or after RedrawToolbar or
				// SetHamburgerMenuVisibility set the flag.
				if (changed || hasRequestedLayout)
				{
					toolbar = toolbar ?? (Toolbar)FindViewById(Resource.Id.toolbar_actionbar);

					if (shouldShowLogo)
					{
						var d = (LayerDrawable)MainActivity.Activity.GetDrawable(Resource.Drawable.navBarWithLogo);
						toolbar.SetBackground(d);
					}
					else
					{
						var d = new ColorDrawable(ColorPalette.NavBarBackground.ToAndroid());
						toolbar.SetBackground(d);
					}

					// on OnLayout, we know we have the correct page for current page. Set back button there.
					var current = ((INavigationPageController)Element).Pages.LastOrDefault();
					if (current != null)
					{
						// The top of the stack decides the back button, so it is reapplied after
						// every push-triggered layout.
						SetBackButton(current);
					}
				}

				hasRequestedLayout = false;
			}
			catch (Exception ex)
			{
				// Any failure during layout is logged as a warning rather than thrown out of the
				// layout pass.
				global::Android.Util.Log.Warn("CAUGHT ERROR", "Some error: " + ex);
			}
		}

		protected override System.Threading.Tasks.Task<bool> OnPushAsync(Page view, bool animated)
		{
			// Both requests run before the base push performs the native transition.
			PagePushedHandler();
			SetShouldShowLogo();

			return base.OnPushAsync(view, animated);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				CurrentPage = e.NewElement.CurrentPage;
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Property names are compared as plain strings, so a renamed property would no longer
			// match here.
			if (e.PropertyName == "ShowLogo")
			{
				SetShouldShowLogo();
			}
			else if (e.PropertyName == "CurrentPage")
			{
				CurrentPage = this.Element.CurrentPage;
			}
			else if (e.PropertyName == NavigationPage.HasNavigationBarProperty.PropertyName)
			{
				var pageSender = sender as NavigationPage;
				if (pageSender != null)
				{
					// Only a NavigationPage sender is handled; other senders are ignored.
					SetHamburgerMenuVisibility(NavigationPage.GetHasNavigationBar(pageSender));
				}
			}

			base.OnElementPropertyChanged(sender, e);
		}

		private void CurrentPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var page = sender as Page;
			if (page == null)
			{
				return;
			}

			// Visibility is copied only while a navigation page is attached to this renderer.
			if (e.PropertyName == PageExtensions.IsBottomTabBarVisibleProperty.PropertyName && this.Element != null)
			{
				var isVisible = page.GetIsBottomTabBarVisible();
				this.Element.SetIsBottomTabBarVisible(isVisible);
			}
			else if (e.PropertyName == "ShowLogo")
			{
				SetShouldShowLogo();
			}
		}

		private void PagePushedHandler()
		{
			RedrawToolbar();
		}

		private void RedrawToolbar()
		{
			toolbar = toolbar ?? (Toolbar)FindViewById(Resource.Id.toolbar_actionbar);

			// When no toolbar can be found, nothing is requested.
			if (toolbar != null)
			{
				hasRequestedLayout = true;
				toolbar.Invalidate();
				toolbar.RequestLayout();
			}
		}

		private void SetHamburgerMenuVisibility(bool isVisible)
		{
			toolbar = toolbar ?? (Toolbar)FindViewById(Resource.Id.toolbar_actionbar);

			if (toolbar != null)
			{
				try
				{
					if (!isVisible)
					{
						// Hiding stores and clears the icon. Showing restores it only when the
						// toolbar has no icon now, so an icon set in the meantime is kept.
						navIconLocalReference = toolbar.NavigationIcon;
						toolbar.NavigationIcon = null;
					}
					else if (toolbar.NavigationIcon == null && navIconLocalReference != null)
					{
						toolbar.NavigationIcon = navIconLocalReference;
					}

					hasRequestedLayout = true;
					toolbar.Invalidate();
					toolbar.RequestLayout();
				}
				catch
				{
					// After any error the cached toolbar and icon are dropped; the next call looks
					// the toolbar up again.
					toolbar = null;
					navIconLocalReference = null;
					// sometimes the reference becomes invalid - we just swallow this for now...
				}
			}
		}

		private void SetBackButton(Page page)
		{
			toolbar = toolbar ?? (Toolbar)FindViewById(Resource.Id.toolbar_actionbar);
			if (toolbar == null)
			{
				return;
			}

			// if the page has a back button style, use it
			if (page is INavigationPageConfig pageConfig)
			{
				// if the style is black, we show that, everything else shows the default
				if (pageConfig.BackButtonStyle == BackButtonStyle.Dark)
				{
					// There is no else branch, so for other styles this method leaves the current
					// icon as it is.
					toolbar.SetNavigationIcon(Resource.Drawable.icBackBlack);
				}
				// The listener is replaced for every INavigationPageConfig page whatever its
				// style; other pages keep the existing listener.
				toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(pageConfig.BackButtonCommand));
			}
		}

		private void SetShouldShowLogo()
		{
			// With no Element attached, current ends up null, the pattern match fails and nothing
			// changes.
			Page current = this.Element != null ? this.Element.CurrentPage : this.Element;
			if (current is IPageWithLogo currentAsIPageWithLogo)
			{
				// only switch titles once, otherwise this page will no longer have the original title
				if (shouldShowLogo == currentAsIPageWithLogo.ShowLogo)
				{
					return;
				}


				if (currentAsIPageWithLogo.ShowLogo)
				{
					// For example, a page titled Rides stores that title and shows an empty one
					// while the logo background is up.
					originalPageTitle = current.Title;
					originalTitlePage = current;
					current.Title = string.Empty;
				}
				else
				{
					// On hide, the stored title is restored; if none was stored for this page the
					// current title is kept.
					originalPageTitle = originalTitlePage == current ? (originalPageTitle ?? current.Title) : current.Title;
					// The stored title is cleared after use, so a later show stores the page's
					// title afresh.
					current.Title = originalPageTitle;
					originalPageTitle = null;
					originalTitlePage = null;
				}

				shouldShowLogo = currentAsIPageWithLogo.ShowLogo;

				// The layout request makes OnLayout swap the toolbar background.
				RedrawToolbar();
			}
		}

		/// <summary>
		/// Bridges a toolbar tap to a CommandEx, and derives from Java.Lang.Object so Android can
		/// call it.
		/// </summary>
		private class NavigationOnClickListener : Java.Lang.Object, Android.Views.View.IOnClickListener
		{
			private CommandEx clickCommand;

			public NavigationOnClickListener(CommandEx clickCommand)
			{
				this.clickCommand = clickCommand;
			}

			public void OnClick(Android.Views.View v)
			{
				// The command always runs with a null parameter.
				clickCommand.Execute(null);
			}
		}
	}
}
