/*
 * Shows a summary of an activity list item as a StackLayout, with bindable properties for the
 * item, a more-menu command and two visibility flags. Changes to Item or StarRatingVisible,
 * whether made through the setters or by bindings, reach one static callback that recomputes
 * whether the star rating element is shown.
 */
using System.Windows.Input;
using DalleVik.Portable.Converters;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Pages;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
	public partial class ActivityItemSummaryView : StackLayout
	{
		/// <summary>
		/// A new Item runs PropertyChangedHandler, so the star rating's visibility follows the new
		/// item's rating.
		/// </summary>
		public static readonly BindableProperty ItemProperty =
			BindableProperty.Create(nameof(Item),
			typeof(ActivityListItem),
			typeof(ActivityItemSummaryView), null, BindingMode.TwoWay, null, PropertyChangedHandler);

		public static readonly BindableProperty MoreMenuTappedCommandProperty =
			BindableProperty.Create(nameof(MoreMenuTappedCommand), typeof(ICommand),
			typeof(ActivityItemSummaryView), null, BindingMode.TwoWay);

		public static readonly BindableProperty MoreMenuVisibleProperty =
			BindableProperty.Create(nameof(MoreMenuVisible),
			typeof(bool),
			typeof(ActivityItemSummaryView), false, BindingMode.TwoWay);

		/// <summary>
		/// Defaults to false, so the star rating stays hidden until a parent turns it on.
		/// </summary>
		public static readonly BindableProperty StarRatingVisibleProperty =
			BindableProperty.Create(nameof(StarRatingVisible),
			typeof(bool),
			typeof(ActivityItemSummaryView), false, BindingMode.TwoWay, null, PropertyChangedHandler);

		public ActivityItemSummaryView()
		{
			InitializeComponent();
		}

		public ActivityListItem Item
		{
			get => (ActivityListItem)GetValue(ItemProperty);
			set
			{
				// Returns early when the value is unchanged, so no extra property-changed
				// notification is raised.
				if (Equals(Item, value))
					return;

				SetValue(ItemProperty, value);
				OnPropertyChanged();
			}
		}

		public ICommand MoreMenuTappedCommand
		{
			get => (ICommand)GetValue(MoreMenuTappedCommandProperty);
			set
			{
				if (Equals(MoreMenuTappedCommand, value))
					return;

				SetValue(MoreMenuTappedCommandProperty, value);
				OnPropertyChanged();
			}
		}

		public bool MoreMenuVisible
		{
			get => (bool)GetValue(MoreMenuVisibleProperty);
			set
			{
				if (MoreMenuVisible == value)
					return;

				SetValue(MoreMenuVisibleProperty, value);
				OnPropertyChanged();
			}
		}

		public bool StarRatingVisible
		{
			get => (bool)GetValue(StarRatingVisibleProperty);
			set
			{
				if (StarRatingVisible == value)
					return;

				SetValue(StarRatingVisibleProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Bindings write through SetValue and skip the setters above, so the visibility update
		/// lives in this callback.
		/// </summary>
		private static void PropertyChangedHandler(BindableObject bindable, object oldValue, object newValue) => (bindable as ActivityItemSummaryView).SetStarRatingVisibility();

		private void SetStarRatingVisibility()
		{
			// A null Item or Rating makes the lifted comparison false. A total of 0 also hides the
			// rating, even when StarRatingVisible is true.
			starRating.IsVisible = StarRatingVisible &&
				Item?.Rating?.Total > 0;
		}
	}
}
