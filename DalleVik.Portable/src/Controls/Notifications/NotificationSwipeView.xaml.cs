/*
 * A SwipeView subclass whose swipe items and content are declared in its paired XAML markup.
 */
using DalleVik.Portable.Converters;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Controls.Notifications
{
	public partial class NotificationSwipeView : Xamarin.Forms.SwipeView
    {
		/// <summary>
		/// InitializeComponent loads that XAML; without it the view would have no content.
		/// </summary>
		public NotificationSwipeView() => InitializeComponent();
	}
}
