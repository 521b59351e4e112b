/*
 * Shows the page model's images in a horizontal carousel, with optional Delete and Back toolbar
 * items that follow the model's flags. The model becomes the page's binding context first, then
 * the carousel binds its position to Index and its items to ImageSourceList. Each item is drawn by
 * the nested ImageTemplate, which overlays the image with left and right arrows shown by the
 * item's place in the list. Both toolbar items are built on first use and reused, and guarded adds
 * and removes keep each in the toolbar at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public class ImageCarouselPage : PageBase
    {
        /// <summary>
        /// Both fields stay null until their item is first added, then keep the same instance and
        /// command binding for later re-adds.
        /// </summary>
        ToolbarItem deleteItem;
        ToolbarItem closeItem;

        public ImageCarouselPage(ImageCarouselPageModel pageModel)
        {
            // This must come before CreateCarousel, which copies BindingContext when it builds the
            // carousel.
            BindingContext = pageModel;

            this.SetBinding(TitleProperty, nameof(pageModel.Title));

            Content = CreateCarousel();

            // These checks set the toolbar from the flags at construction; the handlers below
            // follow later changes.
            if (pageModel.CanDelete)
                AddDeleteToolbarItem();

            if (pageModel.ShowCloseButton)
                AddCloseToolbarItem();

            // Add and remove are no-ops when the item is already present or absent, so repeated
            // events with the same value change nothing.
            pageModel.CanDeleteChanged += (sender, canDelete) =>
            {
                if (canDelete)
                    AddDeleteToolbarItem();
                else
                    RemoveDeleteToolbarItem();
            };

            pageModel.ShowCloseChanged += (sender, showClose) =>
            {
                if (showClose)
                    AddCloseToolbarItem();
                else
                    RemoveCloseToolbarItem();
            };
        }

        CarouselViewControl CreateCarousel()
        {
            var carousel = new CarouselViewControl
            {
                ItemTemplate = new DataTemplate(() => new ImageTemplate()),
                BindingContext = BindingContext,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = CarouselViewOrientation.Horizontal,
                ShowIndicators = true,
            };
            // Position follows Index, so the model's Index picks which image is on screen.
            carousel.SetBinding(CarouselViewControl.PositionProperty, nameof(ImageCarouselPageModel.Index));
            carousel.SetBinding(CarouselViewControl.ItemsSourceProperty, nameof(ImageCarouselPageModel.ImageSourceList));
            return carousel;
        }

        void AddDeleteToolbarItem()
        {
            if (deleteItem is null)
            {
                deleteItem = new ToolbarItem
                {
                    Text = StringResources.MenuItemDelete,
                    Priority = 1,
                    AutomationId = "btnDelete",
                };
                // The command is looked up by name on the page model, the page's binding context.
                deleteItem.SetBinding(MenuItem.CommandProperty, nameof(ImageCarouselPageModel.DeleteImageCommand));
            }

            // Without this check a second call, such as a repeated CanDeleteChanged(true), would
            // add a duplicate button.
            if (!ToolbarItems.Contains(deleteItem))
                ToolbarItems.Add(deleteItem);
        }

        void RemoveDeleteToolbarItem()
        {
            // If the item was never created the field is null, Contains is false and nothing is
            // removed.
            if (ToolbarItems.Contains(deleteItem))
                ToolbarItems.Remove(deleteItem);
        }

        void AddCloseToolbarItem()
        {
            if (closeItem is null)
            {
                closeItem = new ToolbarItem
                {
                    Text = StringResources.ToolbarItemBack,
                    Priority = 1,
                    AutomationId = "btnClose",
                };
                closeItem.SetBinding(MenuItem.CommandProperty, nameof(ImageCarouselPageModel.CloseCommand));
            }

            // Same guard as for Delete: only one Back button is ever added.
            if (!ToolbarItems.Contains(closeItem))
                ToolbarItems.Add(closeItem);
        }

        void RemoveCloseToolbarItem()
        {
            if (ToolbarItems.Contains(closeItem))
                ToolbarItems.Remove(closeItem);
        }

        /// <summary>
        /// One carousel slide: a single star row and column make every child fill the same cell, so
        /// the arrows sit over the image at its edges.
        /// </summary>
        class ImageTemplate : Grid
        {
            CachedImage image;

            public ImageTemplate()
            {
                base.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                base.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var leftArrow = new CachedImage
                {
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30,
                    WidthRequest = 20,
                    DownsampleToViewSize = true,
                    Source = "LeftScrollArrow.png",
                    Aspect = Aspect.AspectFit,
                    AutomationId = "imgArrowLeft",
                };
                // The left arrow hides on the first image: Index 0 gives false, Index 2 gives
                // true.
                leftArrow.SetBinding(IsVisibleProperty, nameof(IndexImageSource.Index), converter: new SourceToTargetTypeConverter<int, bool>(i => i != 0));

                // The right arrow uses the same picture turned 180 degrees to point the other way.
                var rightArrow = new CachedImage
                {
                    Rotation = 180,
                    Margin = new Thickness(10),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 30,
                    WidthRequest = 20,
                    DownsampleToViewSize = true,
                    Source = "LeftScrollArrow.png",
                    Aspect = Aspect.AspectFit,
                    AutomationId = "imgArrowRight",
                };
                // Shown unless this is the last image, so with one image neither arrow appears.
                rightArrow.SetBinding(IsVisibleProperty, nameof(IndexImageSource.IsLast), converter: new ReverseBooleanConverter());

                image = new CachedImage { Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

                // Children added later draw on top, so the image goes first and both arrows stay
                // visible above it.
                Children.Add(image);
                Children.Add(leftArrow);
                Children.Add(rightArrow);
            }

            protected override void OnBindingContextChanged()
            {
                // The context must be an IndexImageSource; a null or other type makes this line
                // throw.
                var imageModel = ((IndexImageSource)BindingContext).ImageModel;

                image.Source = imageModel.LargeImageSource;

                // The base call passes the new context down to the arrows so their visibility
                // bindings update.
                base.OnBindingContextChanged();
            }
        }
    }
}
