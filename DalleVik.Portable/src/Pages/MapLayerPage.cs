/*
 * Shows a list of base layers bound through the page's binding context to Layers and
 * SelectedLayer, each row showing Name with Path as detail.
 */
using Acr.UserDialogs;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public class MapLayerPage : ContentPage
	{
		private bool firstAppear = true;

		public MapLayerPage()
		{
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Builds the list only on the first appearance, so returning to the page keeps the
			// existing list.
			if (firstAppear)
			{
				firstAppear = false;

				Title = "Select Base Layer";

				var lv = new ListView();

				var template = new DataTemplate(typeof(TextCell));
				template.SetBinding(TextCell.DetailProperty, new Binding("Path"));
				template.SetBinding(TextCell.TextProperty, new Binding("Name"));
				lv.ItemTemplate = template;

				lv.SetBinding(ListView.ItemsSourceProperty, new Binding("Layers"));
				lv.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedLayer"));

				Content = lv;
			}
		}
	}
}
