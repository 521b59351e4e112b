/*
 * Gives every notification view model the same NotificationSwipeView template and returns null for
 * null or any other item.
 */
using DalleVik.Portable.Controls.Notifications;
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.PageModels.Notifications.Abstractions;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public class NotificationsDataTemplateSelector : DataTemplateSelector
    {
		private DataTemplate notificationTemplate;


		public NotificationsDataTemplateSelector()
		{
			// Because the template is built from a type, Xamarin.Forms creates a new
			// NotificationSwipeView for each row.
			notificationTemplate = new DataTemplate(typeof(NotificationSwipeView));
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			if(item == null || !(item is NotificationViewModelBase))
            {
				return null;
            }

			return notificationTemplate;
		}
    }
}
