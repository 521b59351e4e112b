/*
 * Shows server environments as text cells with Name as the main text and Description as the detail
 * line.
 */
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
	public class ServerEnvironmentPage : ContentPage
	{
		public ServerEnvironmentPage()
		{
			Title = "Server Environments";

			var listView = new ListView
			{
				ItemTemplate = new DataTemplate(typeof(TextCell))
			};

			listView.ItemTemplate.SetBinding(TextCell.DetailProperty, (ServerEnvironmentInfo vm) => vm.Description);
			listView.ItemTemplate.SetBinding(TextCell.TextProperty, (ServerEnvironmentInfo vm) => vm.Name);
			listView.SetBinding(ListView.ItemsSourceProperty, (ServerEnvironmentPageModel vm) => vm.ServerEnvironmentInfos);
			// The chosen entry goes to the page model's SelectedServer, and because nothing clears
			// it, the row stays highlighted.
			listView.SetBinding(ListView.SelectedItemProperty, (ServerEnvironmentPageModel vm) => vm.SelectedServer);

			Content = listView;
		}
	}
}
