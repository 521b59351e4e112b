/*
 * Builds a list of input cells, each showing an item's Title and Input, with items taken from the
 * page model's Items.
 */
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using XLabs.Platform.Device;

namespace DalleVik.Portable.Pages
{
	public class SampleDataEntryListPage : ContentPage
	{
		public SampleDataEntryListPage(SampleDataEntryListPageModel pageModel, IDisplay display)
		{
			// The device-independent width is read once and shared by every cell the template
			// creates, so cells do not re-query the display.
			var dipWidth = display.DipWidth ();

			var template = new DataTemplate (() => new InputCellText(dipWidth));
			template.SetBinding(InputCellBase.CellTitleProperty, (SampleModel m) => m.Title);
			template.SetBinding(InputCellText.CellInputProperty, (SampleModel m) => m.Input);

			var listView = new ListView{ ItemTemplate = template };

			listView.SetBinding(ListView.ItemsSourceProperty, (SampleDataEntryListPageModel vm) => vm.Items);

			var layout = new StackLayout () {
				Children =  { listView }
			};

			Content = layout;
		}
	}
}
