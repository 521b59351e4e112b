/*
 * Fills the view with one list of a vehicle's trouble codes, drawn with TroubleCodeCell. The
 * list's items come from TroubleCodes on a VehicleReadPageModel binding context supplied by the
 * parent. Each cell binds to one TroubleCode's message, active flag, and first and last occurrence
 * dates.
 */
using System.Linq.Expressions;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.Controls;

namespace DalleVik.Portable.Pages
{
	public class VehicleReadPageTroubleCodesView : StackLayout
	{
		public VehicleReadPageTroubleCodesView() : base()
		{
			HorizontalOptions = LayoutOptions.Fill;
			VerticalOptions = LayoutOptions.Fill;
			// With no spacing or padding, the list spans the whole view edge to edge.
			Spacing = 0;
			Padding = new Thickness(0, 0, 0, 0);

			// Trouble Codes cell definition
			DataTemplate troubleCodesCellTemplate = new DataTemplate(() => new DalleVik.Portable.Controls.TroubleCodeCell());
			troubleCodesCellTemplate.SetBinding<DalleVik.Portable.Models.TroubleCode>(TroubleCodeCell.TitleTextProperty, vm => vm.Message);
			troubleCodesCellTemplate.SetBinding<DalleVik.Portable.Models.TroubleCode>(TroubleCodeCell.ActiveProperty, vm => vm.Active);
			troubleCodesCellTemplate.SetBinding<DalleVik.Portable.Models.TroubleCode>(TroubleCodeCell.DateFirstProperty, vm => vm.OccurrenceDateFirst);
			troubleCodesCellTemplate.SetBinding<DalleVik.Portable.Models.TroubleCode>(TroubleCodeCell.DateLastProperty, vm => vm.OccurrenceDateLast);
	
			// HasUnevenRows lets each trouble code cell take its own height instead of one fixed
			// row height for all.
			var troubleCodesListView = new ListView()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = ColorPalette.SemiTransparent,
				ItemTemplate = troubleCodesCellTemplate,
				HasUnevenRows = true
			};
			troubleCodesListView.SetBinding<DalleVik.Portable.PageModels.VehicleReadPageModel>(ListView.ItemsSourceProperty, vm => vm.TroubleCodes);

			Children.Add(troubleCodesListView);
		}
	}
}
