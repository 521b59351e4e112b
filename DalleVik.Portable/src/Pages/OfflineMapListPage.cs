/*
 * Lists offline maps by name and download status, bound to the page model's ListSource. Tapping a
 * map that can be downloaded marks it Selected and runs DoneCommand with false. Leaving the page
 * runs DoneCommand with true.
 */
namespace DalleVik.Portable.Pages
{
	using DalleVik.Portable.Models;
	using DalleVik.Portable.PageModels;
	using Xamarin.Forms;

    public class OfflineMapListPage : ContentPage
	{
		private OfflineMapListPageModel pageModel;

		public OfflineMapListPage(OfflineMapListPageModel pageModel)
		{
			this.pageModel = pageModel;

			var cellTemplate = new DataTemplate(() => new IconLabelLabelIconCell(string.Empty, string.Empty, false));
			cellTemplate.SetBinding<OfflineMap>(IconLabelLabelIconCell.CellTitleProperty, vm => vm.Name);
			// EnumConverter turns the status enum into the right-hand detail text.
			cellTemplate.SetBinding<OfflineMap>(IconLabelLabelIconCell.CellRightDetailsProperty, vm => vm.Status, BindingMode.Default, new EnumConverter<OfflineMapDownloadStatus>());
			var listView = new ListView
					{
						ItemTemplate = cellTemplate
					};
			listView.SetBinding<OfflineMapListPageModel>(ListView.ItemsSourceProperty, 
					vm => vm.ListSource);
			listView.ItemSelected += (sender, e) =>
			{
				var map = (OfflineMap)e.SelectedItem;
				// Maps in any other status, and a cleared selection with a null item, are ignored.
				if (map != null && map.Status == OfflineMapDownloadStatus.AvailableForDownload)
				{
					// The status is changed before DoneCommand runs, so the page model already
					// sees the map as Selected.
					map.Status = OfflineMapDownloadStatus.Selected;
					this.pageModel.DoneCommand.Execute(false);
				}
			};

			this.Content = listView;
		}

		protected override void OnDisappearing()
		{
            // The base OnDisappearing is not called here; the command runs every time the page
            // leaves view.
            pageModel.DoneCommand.Execute(true);
		}

	}
}
