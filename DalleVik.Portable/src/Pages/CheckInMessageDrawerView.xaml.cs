/*
 * Builds a top drawer for a check-in message. The constructor sets two row-visibility flags, lays
 * out the drawer, then assigns the view model as the binding context. The overrides supply the
 * summary and details views, and bind the external label and icon to MessageDate and
 * DrawerSummaryIcon on that context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CheckInMessageDrawerView : TopDrawerView
    {
        public CheckInMessageDrawerView(CheckInMessageDrawerViewModel viewModel)
        {
            ButtonsAndDetailsRowIsVisisble = false; // There are no buttons in this drawer at the moment
            IconAndTextDetailsRowIsVisisble = true; //Want to show icons and row details
            // The flags are assigned before this call, so they are already set while the drawer
            // layout is built.
            LayoutDrawerView();
            // BindingContext is inherited by child elements, so the label and icon bindings
            // resolve against this view model.
            BindingContext = viewModel;
        }

        protected override View CreateSummary() => new CheckInMessageSummaryView();

        protected override View CreateDetails() => new CheckInMessageDetailsView();

        protected override Label CreateExternalLabel()
        {
            var externalLabel = base.CreateExternalLabel();

            externalLabel.VerticalTextAlignment = TextAlignment.Center;

            externalLabel.SetBinding(Label.TextProperty, new Binding("MessageDate"));

            return externalLabel;
        }

        protected override Image CreateExternalIcon()
        {
            var externalIcon = base.CreateExternalIcon();
            externalIcon.SetBinding(Image.SourceProperty, new Binding("DrawerSummaryIcon"));
            return externalIcon;
        }
    }
}
