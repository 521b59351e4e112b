/*
 * Builds a parcel drawer on TopDrawerView by overriding the hooks that supply its summary,
 * details, inner grid and external buttons. The summary and details views share the constructor's
 * view model as BindingContext. The single external button is a horizontal image-and-label pair
 * bound to properties by name.
 */
using System.Collections.Generic;
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Extensions;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public class ParcelDrawerView : TopDrawerView
    {
        private readonly ParcelDrawerViewModel parcelDrawerViewModel;

        public ParcelDrawerView(ParcelDrawerViewModel viewModel)
        {
            // Assigned before LayoutDrawerView so that any of the overrides below it reaches see
            // the view model rather than null.
            parcelDrawerViewModel = viewModel;
            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            return new ParcelSummaryView
            {
                BindingContext = parcelDrawerViewModel
            };
        }

        protected override Grid CreateInnerGrid()
        {
            // Keeps the base grid and only removes row gaps and adds 10 units of bottom padding.
            var parcelGrid = base.CreateInnerGrid();

            parcelGrid.RowSpacing = 0;
            parcelGrid.Padding = new Thickness(0, 0, 0, 10);

            return parcelGrid;
        }

        protected override View CreateDetails()
        {
            return new ParcelDetailsView
            {
                BindingContext = parcelDrawerViewModel
            };
        }

        protected override IEnumerable<View> CreateExternalButtons()
        {
            return new List<View>
            {
                CreateIconAndTextParcel()
            };
        }

        StackLayout CreateIconAndTextParcel()
        {
            var cImg = new ColorableImage
            {
                AutomationId = "imgParcelInfo"
            };
            // The converter turns the LandInfoColor string into the image source; like the label
            // binding below, it sets no Source, so it resolves against whatever BindingContext
            // this layout inherits where it is placed.
            cImg.SetBinding(ColorableImage.ColorableImageSourceProperty, new Binding("LandInfoColor", converter: new StringToColorableImageSourceConverter()));

            var l = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = ColorPalette.Black,
                FontSize = FontHelper.BodyText,
            };
            l.SetBinding(Label.TextProperty, new Binding("ParcelNumbText"));

            var sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            sl.Children.Add(cImg);
            sl.Children.Add(l);

            return sl;
        }
    }
}
