/*
 * Builds the summary section of the planned-ride drawer in code: a header row with a
 * back-navigation stack and a title, followed by an image slider. Every binding path points into
 * PlannedRideDrawerViewModel, so the view expects that model as its inherited BindingContext,
 * which PlannedRideDrawerView sets. Each new instance also tags an analytics screen.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Converters;

namespace DalleVik.Portable.Pages
{
    public class PlannedRideSummaryView : StackLayout
    {
        public PlannedRideSummaryView()
        {
            var labelText = new TopDrawerTitleView
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            // The title follows PlannedRide.Name. The more-menu command and visibility and the
            // shared-by subtext are bound to separate view model members, and the subtext text is
            // converted from Share.
            labelText.SetBinding(TopDrawerTitleView.TextProperty, nameof(PlannedRideDrawerViewModel.PlannedRide) + "." + nameof(Models.PlannedRide.Name));
            labelText.SetBinding(TopDrawerTitleView.MoreMenuTappedCommandProperty, nameof(PlannedRideDrawerViewModel.ShowMoreMenuCommand));
            labelText.SetBinding(TopDrawerTitleView.MoreMenuVisibleProperty, nameof(PlannedRideDrawerViewModel.ShowMoreMenu));
            labelText.SetBinding(TopDrawerTitleView.SubtextVisibilityProperty, nameof(PlannedRideDrawerViewModel.IsExternallySharedContent));
            labelText.SetBinding(TopDrawerTitleView.SubtextProperty, nameof(PlannedRideDrawerViewModel.Share), converter: new ShareToSharedByStringConverter());
            // AutomationId is derived from the ride's Guid by the converter, with
            // lblPlannedRideName as its parameter.
            labelText.SetBinding(
                AutomationIdProperty,
                new Binding(nameof(PlannedRideDrawerViewModel.PlannedRide) + ".Guid", converter: new AutomationIdGuidConverter(), converterParameter: "lblPlannedRideName"));

            var navigationStack = new ModelDrawerNavigationStack
            {
                IconSource = "IconTabsRoutes.png",
                Margin = new Thickness(10, 15, 0, 0)
            };
            navigationStack.SetBinding(ModelDrawerNavigationStack.NavigateBackCommandProperty, nameof(PlannedRideDrawerViewModel.NavigateBackCommand));
            // Back navigation shows only while the view model reports CanGoBack, and its icon
            // takes the ride's color.
            navigationStack.SetBinding(IsVisibleProperty, nameof(PlannedRideDrawerViewModel.CanGoBack));
            navigationStack.SetBinding(ModelDrawerNavigationStack.IconColorProperty, nameof(PlannedRideDrawerViewModel.PlannedRide) + "." + nameof(Models.PlannedRide.Color));

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            // The navigation stack is added first, so it precedes the title in the horizontal
            // header.
            header.Children.Add(navigationStack);
            header.Children.Add(labelText);
            Children.Add(header);

            var imageScroller = CreateImageSlider();
            Children.Add(imageScroller);

            App.Localytics.TagScreen("Planned Ride Summary");
        }

        /// <summary>
        /// Being static, this uses no instance state. The slider binds the fly-by URL, link command
        /// and state from the BindingContext it inherits, and each item is a RideImageCell given
        /// the slider itself.
        /// </summary>
        public static Grid CreateImageSlider()
        {
            var scroll = new ImageScrollView
            {
                IsReadOnly = true
            };
            scroll.SetBinding(ImageScrollView.FlyByUrlProperty,
                nameof(PlannedRideDrawerViewModel.FlyByUrl));
            scroll.SetBinding(ImageScrollView.OpenAyvriLinkCommandProperty,
                nameof(PlannedRideDrawerViewModel.OpenFlyByLink));
            scroll.SetBinding(ImageScrollView.AyvriStateProperty,
                nameof(PlannedRideDrawerViewModel.FlyByState));

            var dataTemplate = new DataTemplate(() => new RideImageCell(scroll));
            scroll.ItemTemplate = dataTemplate;
            scroll.Margin = new Thickness(0, 15, 0, 0);
            // The scroll view is returned as a Grid, so ImageScrollView must derive from Grid.
            return scroll;
        }
    }
}
