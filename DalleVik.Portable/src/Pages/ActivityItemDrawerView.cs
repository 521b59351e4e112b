/*
 * Builds a top drawer for one activity item entirely in code. Every view is wired by bindings
 * whose paths are property names of ActivityItemDrawerViewModel, so they resolve against whatever
 * binding context the drawer is given. The constructor sets no context. The summary part stacks a
 * back button, an item summary and an image slider. The details part is an ActivityItemDetailsView
 * marked as shown in a drawer. The external buttons are the base buttons with like and favorite
 * buttons put in front.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Controls.Buttons;
using System.Reactive;
using DalleVik.Portable.Models;
using Model = DalleVik.Portable.PageModels.ActivityListItem;

namespace DalleVik.Portable.Pages
{
    public class ActivityItemDrawerView : TopDrawerView
    {
        /// <summary>
        /// No binding context is assigned here, so the bindings created by the overrides stay
        /// unresolved until a context is set from outside.
        /// </summary>
        public ActivityItemDrawerView()
        {
            LayoutDrawerView();
        }

        protected override View CreateSummary()
        {
            var itemSummary = new ActivityItemSummaryView
            {
                Margin = new Thickness(0, 15, 0, 0)
            };
            itemSummary.SetBinding(ActivityItemSummaryView.ItemProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ActivityListItem)));
            itemSummary.SetBinding(ActivityItemSummaryView.MoreMenuVisibleProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ShowMoreMenu)));
            itemSummary.SetBinding(ActivityItemSummaryView.MoreMenuTappedCommandProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ShowMoreMenuCommand)));


            // The navigation stack acts as a back button; its negative right margin of -5 pulls
            // the item summary slightly towards it.
            var backButton = new ModelDrawerNavigationStack() { };
            backButton.Margin = new Thickness(10, 15, -5, 0);
            backButton.SetBinding(ModelDrawerNavigationStack.NavigateBackCommandProperty, nameof(PageModels.ActivityItemDrawerViewModel.NavigateBackCommand));
            // The back button is shown only while CanGoBack is true, so the first drawer in a
            // sequence shows the summary alone.
            backButton.SetBinding(IsVisibleProperty, nameof(PageModels.ActivityItemDrawerViewModel.CanGoBack));

            var navAndTitle = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = {
                            backButton,
                            itemSummary
                        }
            };

            var layout = new StackLayout
            {
                Spacing = 10,
                Children = {
                            navAndTitle
                        }
            };

            // The slider goes below the navigation row, inside a vertical stack with spacing 10,
            // plus its own top margin.
            var imageSlider = CreateImageSlider();
            imageSlider.Margin = new Thickness(0, 5, 0, 0);
            layout.Children.Add(imageSlider);

            return layout;
        }

        protected override View CreateDetails()
        {
            var itemView = new ActivityItemDetailsView
            {
                IsInDrawer = true
            };
            itemView.SetBinding(ActivityItemDetailsView.ItemProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ActivityListItem)));
            itemView.SetBinding(ActivityItemDetailsView.ItemChildrenProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ChildItemViewModels)));
            itemView.SetBinding(ActivityItemDetailsView.RatingChangedCommandProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.RatingChangedCommand)));
            itemView.SetBinding(ActivityItemDetailsView.LaunchExternalUrlCommandProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.LaunchExternalUrlCommand)));
            itemView.SetBinding(ActivityItemDetailsView.LaunchNavigationCommandProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.LaunchNavigationCommand)));
            itemView.SetBinding(ActivityItemDetailsView.ChildItemTappedCommandProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ChildItemTappedCommand)));
            itemView.SetBinding(ActivityItemDetailsView.RatingIsVisibleProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.RatingIsVisible)));
            itemView.SetBinding(ActivityItemDetailsView.CanRateProperty, 
                new Binding(nameof(PageModels.ActivityItemDrawerViewModel.IsAuthenticated), converter: new ReverseBooleanConverter()));

            return itemView;
        }

        /// <summary>
        /// Keeps the base class buttons and places the like and favorite buttons ahead of them.
        /// </summary>
        protected override IEnumerable<View> CreateExternalButtons()
        {
            var drawerButtons = base.CreateExternalButtons().ToList();


            var favoriteButton = new EntityActionToggleButton
            {
                HeightRequest = 30,
            };
            // The image, via the converter, and IsToggled both bind to IsFavoritedByUser on the
            // current item, so the icon and the toggle state follow the same flag.
            favoriteButton.SetBinding(Button.ImageSourceProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ActivityListItem) + "." + nameof(Model.IsFavoritedByUser), converter: new FavoritedImageSourceConverter()));
            favoriteButton.SetBinding(Button.CommandProperty, nameof(PageModels.ActivityItemDrawerViewModel.ToggleFavoriteCommand));
            favoriteButton.SetBinding(IsVisibleProperty, nameof(PageModels.ActivityItemDrawerViewModel.IsFavoritable));
            favoriteButton.SetBinding(ToggleButtonPrimary.IsToggledProperty, nameof(PageModels.ActivityItemDrawerViewModel.ActivityListItem) + "." + nameof(Model.IsFavoritedByUser));
            // Index 0 puts the favorite button ahead of all base buttons.
            drawerButtons.Insert(0, favoriteButton);

            var likeButton = new LikeButton();
            likeButton.SetBinding(LikeButton.LikesProperty, nameof(PageModels.ActivityItemDrawerViewModel.ActivityListItem) + "." + nameof(Model.Likes));
            likeButton.SetBinding(LikeButton.IsLikedByUserProperty, nameof(PageModels.ActivityItemDrawerViewModel.ActivityListItem) + "." + nameof(Model.IsLikedByUser));
            likeButton.SetBinding(LikeButton.CommandProperty, nameof(PageModels.ActivityItemDrawerViewModel.ToggleLikeCommand));
            // The item itself is passed as command parameter, so ToggleLikeCommand receives the
            // item being liked.
            likeButton.SetBinding(LikeButton.CommandParameterProperty, nameof(PageModels.ActivityItemDrawerViewModel.ActivityListItem));
            likeButton.SetBinding(IsVisibleProperty, nameof(PageModels.ActivityItemDrawerViewModel.IsLikeable));

            // This second insert at index 0 pushes the favorite button back one place, so the
            // final order is like, favorite, then the base buttons.
            drawerButtons.Insert(0, likeButton);

            return drawerButtons;
        }

        /// <summary>
        /// ImageScrollView is returned as a Grid, so it must derive from Grid; it is read only and
        /// driven wholly by bindings to the drawer's view model.
        /// </summary>
        private static Grid CreateImageSlider()
        {
            var scroll = new ImageScrollView()
            {
                IsReadOnly = true
            };

            scroll.SetBinding(ImageScrollView.ShowAyvriProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ShowFlyBy)));
            scroll.SetBinding(ImageScrollView.ImagesSourceProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ImageList)));
            scroll.SetBinding(ImageScrollView.TapImageCommandProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ExpandImage)));
            scroll.SetBinding(IsVisibleProperty, nameof(PageModels.ActivityItemDrawerViewModel.ShowImageSlider));
            scroll.SetBinding(ImageScrollView.OpenAyvriLinkCommandProperty, nameof(PageModels.ActivityItemDrawerViewModel.FlyByCommand));
            // The path walks ActivityListItem.Model as a PlannedRide; when any step is null or
            // cannot be resolved, FlyByUrl receives null through FallbackValue.
            scroll.SetBinding(ImageScrollView.FlyByUrlProperty, new Binding(nameof(PageModels.ActivityItemDrawerViewModel.ActivityListItem) + "." + nameof(Model.Model) + "." + nameof(PlannedRide.FlyByUrl)) { FallbackValue = null });

            // Each image item gets a new RideImageCell, which is handed the owning scroll view.
            scroll.ItemTemplate = new DataTemplate(() =>
            {
                return new RideImageCell(scroll);
            });

            scroll.Margin = new Thickness(0, 5);

            return scroll;
        }
    }
}
