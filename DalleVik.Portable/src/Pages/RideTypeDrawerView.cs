/*
 * Shows a top drawer whose summary is a two-segment control for choosing between the off-road and
 * snow ride types. The constructor stores the view model and turns off the close button and the
 * buttons-and-details row before laying out the drawer. CreateSummary wraps the segment control in
 * a gray stack with a 15-unit margin. The control starts on the segment matching the view model's
 * current ride type, and each user change runs the view model's update command with the matching
 * AppSku.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CommonMark;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using HorizontalAlignment = Xamarin.Forms.TextAlignment;

namespace DalleVik.Portable.Pages
{
    public class RideTypeDrawerView : TopDrawerView
    {
        SegmentControl segmentControl;
        RideTypeDrawerViewModel viewModel;

        public RideTypeDrawerView(RideTypeDrawerViewModel viewModel)
        {
            this.viewModel = viewModel;
            IsCloseButtonVisible = false;
            ButtonsAndDetailsRowIsVisisble = false;
            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            segmentControl = CreateSegmentControl();

            var mainStack = new StackLayout
            {
                BackgroundColor = ColorPalette.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = 15,
                Padding = 0,
                Spacing = 0
            };

            mainStack.Children.Add(segmentControl);

            return mainStack;
        }

        private SegmentControl CreateSegmentControl()
        {
            var control = new SegmentControl(true, 44) {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                TintColor = ColorPalette.PrimaryAppColor,              
            };

            // Icons and labels are matched by index: position 0 is off-road and position 1 is
            // snow, and the change handler below relies on that same order.
            control.IconsList = new System.Collections.Generic.List<string>
            {
                "IconToolbarRideTypeORV.png",
                "IconToolbarRideTypeSNO.png"
            };

            control.SegmentsList = new System.Collections.Generic.List<string>
            {
                StringResources.RideTypeOffRoad,
                StringResources.RideTypeSnow
            };

            // Set before the handler is attached, so choosing the starting segment cannot run the
            // update command from this handler.
            control.SelectedSegment = GetSelectedSegmentIndex();

            // Only indices 0 and 1 are handled; any other index leaves the ride type unchanged.
            control.SelectedSegmentChanged += (sender, segmentIndex) => {
                
                switch (segmentIndex)
                {
                    case 0: //Off Road
                        viewModel.UpdateCurrentRideTypeCommand.Execute(AppSku.ORV);
                        break;
                    case 1: // Snow
                        viewModel.UpdateCurrentRideTypeCommand.Execute(AppSku.SNO);
                        break;
                }
                
            };

            return control;
        }

        int GetSelectedSegmentIndex()
        {
            // Any ride type other than ORV shows as the snow segment.
            return viewModel.CurrentRideType == AppSku.ORV ? 0 : 1;
        }

    }
}
