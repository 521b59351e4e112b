/*
 * Xamarin.Forms page for the dealer page model. It builds its content only the first time it
 * appears: a stack layout holding a details view sized to the display width, with the page title
 * bound to Title. When the page disappears, it runs the model's DoneCommand with true.
 */
using DalleVik.Portable.PageModels;
using DalleVik.Portable.ViewModels;
using XLabs.Platform.Device;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
	public class DealerReadPage : ContentPageBase
	{
        DealerReadPageDetailsView detailsView;

	    IDisplay display;
	    DealerReadPageModel pageModel;

        /// <summary>
        /// OnAppearing fires each time the page is shown; this flag keeps the layout from being
        /// rebuilt.
        /// </summary>
        bool firstAppearing = true;

	    public DealerReadPage(DealerReadPageModel pageModel, IDisplay display, IDevice device)
	    {
	        this.pageModel = pageModel;
	        this.display = display;
	    }

	    protected override void OnAppearing()
		{
			base.OnAppearing ();

			if (firstAppearing)
			{
				firstAppearing = false;

                var layout = new StackLayout
			    {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = 0,
                    Spacing = 0,
			    };
                Content = layout;

                detailsView = new DealerReadPageDetailsView(display.DipWidth());
                layout.Children.Add(detailsView);

			    // The title follows Title through the binding context, so it switches between
			    // "Dealer" and "Preferred Dealer" as the flag changes.
			    this.SetBinding<DealerReadPageModel>(TitleProperty, vm => vm.Title);
			}
		}

	    protected override void OnDisappearing()
	    {
	        if (pageModel.DoneCommand.CanExecute(null))
	        {
	            // DoneCommand casts this argument to bool and passes it to GoBack.
	            pageModel.DoneCommand.Execute(true);
	        }
	    }
	}
}
