/*
 * Shows the offline map list bound to the given page model, wires the back button to its back
 * command, and hands a tapped map to the model for download details before clearing the selection.
 */
using System;
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Pages
{
	public partial class OfflineMapListAllPage : PageBase
	{
		OfflineMapListAllPageModel viewModel;

		public OfflineMapListAllPage (OfflineMapListAllPageModel pageModel)
		{
			InitializeComponent();
			BindingContext = viewModel = pageModel;

			backButton.SetBinding(BackToolbarItem.CommandProperty, nameof(viewModel.BackCommand));

			Title = StringResources.OfflineMapsText.SkuCasing();
		}
		/// <summary>
		/// Clearing SelectedItem below raises this event again with a null item, which the type
		/// test then ignores; clearing also lets the same row be tapped twice.
		/// </summary>
		async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// don't do anything if we just de-selected the row
			if (e.SelectedItem is OfflineMap offlineMap)
			{
                // do something with the selection
				await viewModel.ShowMapDownloadDetails(offlineMap);

                // de-select the row
                ((ListView)sender).SelectedItem = null;
            }
		}
	}

}
