/*
 * Lists the page model's RideFiles as plain text cells, each showing the item itself as text, and
 * hands the tapped file to ShowRideUtilityCommand.
 */
using Xamarin.Forms;

using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class RideFileUtilitiesPage : ContentPageBase
	{
		public RideFileUtilitiesPage (RideFileUtilitiesPageModel pageModel)
		{
			var listView = new ListView
			{
				ItemTemplate = new DataTemplate(typeof(TextCell))
			};
			listView.SetBinding(ListView.ItemsSourceProperty, 
                (RideFileUtilitiesPageModel pm) => pm.RideFiles);
			listView.ItemTemplate.SetBinding(TextCell.TextProperty, ".");

			listView.ItemSelected += (sender, e) =>
			{
				if (e.SelectedItem != null)
				{
					// Clearing the selection lets the same file be tapped again; this re-raises
					// ItemSelected with null, which the check above ignores.
					listView.SelectedItem = null;
					pageModel.ShowRideUtilityCommand.Execute(e.SelectedItem);
				}
			};

			Content = listView;
		}
	}
}
