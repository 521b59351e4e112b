/*
 * Hosts the details panel for one activity list item inside a StackLayout. Whenever Item changes,
 * a static handler picks a concrete details view from the item's EntityType and removes every
 * child of detailsStack except the first. It binds the new view's properties to this control's own
 * bindable properties, using this control as the binding source, and then appends it. As a result,
 * commands and child collections supplied by the page flow through this control into the inner
 * view. IsInDrawer only adjusts the bottom margin of detailsStack for collections that have items,
 * and SelectedTabIndex is reset to 0 after every Item change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Pages.CommunityTab;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls
{
	public partial class ActivityItemDetailsView : StackLayout
	{
		#region Dependency Properties
		/// <summary>
		/// Like every property here, the CLR setter returns early on an equal value, so no
		/// PropertyChanged is raised for no-op assignments; bindings write through SetValue
		/// directly and do not pass through this check.
		/// </summary>
		public static readonly BindableProperty RatingChangedCommandProperty =
			BindableProperty.Create("RatingChangedCommand", typeof(ICommand), typeof(ActivityItemDetailsView), null);
		public ICommand RatingChangedCommand
		{
			get { return (ICommand)GetValue(RatingChangedCommandProperty); }
			set
			{
				if (Equals(RatingChangedCommand, value))
				{
					return;
				}

				SetValue(RatingChangedCommandProperty, value);
				OnPropertyChanged("RatingChangedCommand");
			}
		}

		public static readonly BindableProperty ShowMapCommandProperty =
			BindableProperty.Create("ShowMapCommand", typeof(ICommand), typeof(ActivityItemDetailsView), null);
		public ICommand ShowMapCommand
		{
			get { return (ICommand)GetValue(ShowMapCommandProperty); }
			set
			{
				if (Equals(ShowMapCommand, value))
				{
					return;
				}

				SetValue(ShowMapCommandProperty, value);
				OnPropertyChanged("ShowMapCommand");
			}
		}

		/// <summary>
		/// Defaults to TwoWay, so the -1/0 reset written by the Item handler flows back to whatever
		/// source is bound here.
		/// </summary>
		public static readonly BindableProperty SelectedTabIndexProperty =
			BindableProperty.Create("SelectedTabIndex", typeof(int), typeof(ActivityItemDetailsView), 0, BindingMode.TwoWay);
		public int SelectedTabIndex
		{
			get { return (int)GetValue(SelectedTabIndexProperty); }
			set
			{
				if (SelectedTabIndex == value)
				{
					return;
				}

				SetValue(SelectedTabIndexProperty, value);
				OnPropertyChanged("SelectedTabIndex");
			}
		}

		/// <summary>
		/// The propertyChanged callback rebuilds the inner details view; Xamarin.Forms invokes it
		/// only when the stored value actually changes.
		/// </summary>
		public static readonly BindableProperty ItemProperty =
			BindableProperty.Create("Item", typeof(ActivityListItem), typeof(ActivityItemDetailsView), null, propertyChanged: ItemPropertyChangedHandler);
		public ActivityListItem Item
		{
			get { return (ActivityListItem)GetValue(ItemProperty); }
			set
			{
				if (Equals(Item, value))
				{
					return;
				}

				SetValue(ItemProperty, value);
				OnPropertyChanged("Item");
			}
		}

		/// <summary>
		/// Changing this recomputes the bottom margin of detailsStack; the inner details view also
		/// receives it through a binding.
		/// </summary>
		public static readonly BindableProperty IsInDrawerProperty =
			BindableProperty.Create("IsInDrawer", typeof(bool), typeof(ActivityItemDetailsView), null, propertyChanged: IsInDrawerPropertyChangedHandler);
		public bool IsInDrawer
		{
			get { return (bool)GetValue(IsInDrawerProperty); }
			set
			{
				if (IsInDrawer == value)
				{
					return;
				}

				SetValue(IsInDrawerProperty, value);
				OnPropertyChanged("IsInDrawer");
			}
		}

		/// <summary>
		/// Only forwarded to details views derived from ActivityPageDetailsCollectionViewBase.
		/// </summary>
		public static readonly BindableProperty ItemChildrenProperty =
			BindableProperty.Create("ItemChildren", typeof(IEnumerable<CollectionItemViewModel>), typeof(ActivityItemDetailsView), null);
		public IEnumerable<CollectionItemViewModel> ItemChildren
		{
			get { return (IEnumerable<CollectionItemViewModel>)GetValue(ItemChildrenProperty); }
			set
			{
				if (Equals(ItemChildren, value))
				{
					return;
				}

				SetValue(ItemChildrenProperty, value);
				OnPropertyChanged("ItemChildren");
			}
		}

		public static readonly BindableProperty LaunchExternalUrlCommandProperty =
			BindableProperty.Create("LaunchExternalUrlCommand", typeof(ICommand), typeof(ActivityItemDetailsView), null);
		public ICommand LaunchExternalUrlCommand
		{
			get { return (ICommand)GetValue(LaunchExternalUrlCommandProperty); }
			set
			{
				if (Equals(LaunchExternalUrlCommand, value))
				{
					return;
				}

				SetValue(LaunchExternalUrlCommandProperty, value);
				OnPropertyChanged("LaunchExternalUrlCommand");
			}
		}

		public static readonly BindableProperty LaunchNavigationCommandProperty =
			BindableProperty.Create("LaunchNavigationCommand", typeof(ICommand), typeof(ActivityItemDetailsView), null);
		public ICommand LaunchNavigationCommand
		{
			get { return (ICommand)GetValue(LaunchNavigationCommandProperty); }
			set
			{
				if (Equals(LaunchNavigationCommand, value))
				{
					return;
				}

				SetValue(LaunchNavigationCommandProperty, value);
				OnPropertyChanged("LaunchNavigationCommand");
			}
		}

		public static readonly BindableProperty ChildItemTappedCommandProperty =
			BindableProperty.Create("ChildItemTappedCommand", typeof(ICommand), typeof(ActivityItemDetailsView), null);
		public ICommand ChildItemTappedCommand
		{
			get { return (ICommand)GetValue(ChildItemTappedCommandProperty); }
			set
			{
				if (Equals(ChildItemTappedCommand, value))
				{
					return;
				}

				SetValue(ChildItemTappedCommandProperty, value);
				OnPropertyChanged("ChildItemTappedCommand");
			}
		}

		public static readonly BindableProperty RatingIsVisibleProperty =
			BindableProperty.Create("RatingIsVisible", typeof(bool), typeof(ActivityItemDetailsView));
		public bool RatingIsVisible
		{
			get { return (bool)GetValue(RatingIsVisibleProperty); }
			set
			{
				if (RatingIsVisible == value)
				{
					return;
				}

				SetValue(RatingIsVisibleProperty, value);
				OnPropertyChanged("RatingIsVisible");
			}
		}

		public static readonly BindableProperty CanRateProperty =
			BindableProperty.Create("CanRate", typeof(bool), typeof(ActivityItemDetailsView));
		public bool CanRate
		{
			get { return (bool)GetValue(CanRateProperty); }
			set
			{
				if (CanRate == value)
				{
					return;
				}

				SetValue(CanRateProperty, value);
				OnPropertyChanged("CanRate");
			}
		}
		#endregion Dependency Properties

		/// <summary>
		/// InitializeComponent builds the XAML part, including detailsStack, whose first child is
		/// kept across Item changes.
		/// </summary>
		public ActivityItemDetailsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Runs on the UI side after Item is stored, so bindings to "Item" on the new inner view
		/// immediately see the new value.
		/// </summary>
		private static void ItemPropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as ActivityItemDetailsView;
			var item = (ActivityListItem)newValue;
			// A null item leaves the previous details view, margin and tab index untouched.
			if (item == null)
				return;

			// Entity types without a case leave this null: the old inner view is kept, but the
			// margin and tab reset below still run.
			ActivityPageDetailsViewBase detailsView = null;

			// Show the details view
			switch (item.EntityType)
			{
				case EntityType.Event:
					var eventView = new EventActivityPageDetailsView();
					// Only the event view receives the URL and navigation commands.
					eventView.SetBinding(EventActivityPageDetailsView.LaunchExternalUrlCommandProperty, new Binding("LaunchExternalUrlCommand", source: view));
					eventView.SetBinding(EventActivityPageDetailsView.LaunchNavigationCommandProperty, new Binding("LaunchNavigationCommand", source: view));
					detailsView = eventView;
					break;
				case EntityType.PlannedRide:
					detailsView = new PlannedRideActivityPageDetailsView();
					break;
				case EntityType.TrackedRide:
					detailsView = new TrackedRideActivityPageDetailsView();
					break;
				case EntityType.Waypoint:
					detailsView = new WaypointActivityPageDetailsView();
					break;
				case EntityType.Collection:
					detailsView = new CollectionActivityPageDetailsView();
					break;
				case EntityType.Geofence:
					detailsView = new GeofenceActivityPageDetailsView();
					break;
			}

			// collection pages have margin around the table's collection view
			var collection = item.Model as Collection;
			// For example, a collection with 3 items outside a drawer gets Thickness(20, 15, 20,
			// 20); inside a drawer the bottom becomes 0. An empty collection or a non-collection
			// model leaves the margin as it was.
			if (collection?.Items != null && collection.Items.Any())
				view.detailsStack.Margin = new Thickness(20, 15, 20, view.IsInDrawer ? 0 : 20);

			if (detailsView != null)
			{
				var children = view.detailsStack.Children;
				// Removes from the end until only index 0 remains; with no children at all, the
				// loop does not run.
				while (children.Count > 1)
					children.RemoveAt(children.Count - 1);

				// Set bindings
				detailsView.SetBinding(ActivityPageDetailsViewBase.ItemProperty, new Binding("Item", source: view));
				// Because each binding uses this control as its source, later changes to Item,
				// IsInDrawer or ShowMapCommand here reach the inner view without rebuilding it.
				detailsView.SetBinding(ActivityPageDetailsViewBase.IsInDrawerProperty, new Binding("IsInDrawer", source: view));
				detailsView.SetBinding(ActivityPageDetailsViewBase.ShowMapCommandProperty, new Binding("ShowMapCommand", source: view));

				// Collection-based views additionally get the child list and the tap command.
				var collectionPage = detailsView as ActivityPageDetailsCollectionViewBase;
				if (collectionPage != null)
				{
					collectionPage.SetBinding(ActivityPageDetailsCollectionViewBase.ItemChildrenProperty, new Binding("ItemChildren", source: view));
					collectionPage.SetBinding(ActivityPageDetailsCollectionViewBase.ChildItemTappedCommandProperty, new Binding("ChildItemTappedCommand", source: view));
				}

				// The view is appended only after its bindings are set, so it first renders with
				// the current values.
				children.Add(detailsView);
			}

			// Writing -1 first guarantees that the following write of 0 is a real change even when
			// the index was already 0; otherwise the equality check in the setter would swallow it
			// and the first tab would not be reselected.
			view.SelectedTabIndex = -1;
			view.SelectedTabIndex = 0;
		}

		/// <summary>
		/// Mirrors the margin rule of the Item handler, so toggling IsInDrawer alone updates the
		/// bottom margin without rebuilding the inner view.
		/// </summary>
		private static void IsInDrawerPropertyChangedHandler(BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as ActivityItemDetailsView;
			var isInDrawer = (bool)newValue;

			// collection pages have margin around the table's collection view
			var collection = view?.Item?.Model as Collection;
			// Uses newValue rather than reading the property back; for example, moving a 2-item
			// collection into a drawer changes the bottom margin from 20 to 0. The
			// null-conditional chain skips the update when Item or its model is null.
			if (collection?.Items != null && collection.Items.Any())
				view.detailsStack.Margin = new Thickness(20, 15, 20, isInDrawer ? 0 : 20);
		}
	}
}
