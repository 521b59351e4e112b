/*
 * Shows a horizontally scrolling strip of image views, with an optional Ayvri cell before them and
 * an add-photos button when there are no images and the control is editable. Changing FlyByUrl,
 * ImagesSource or ShowAyvri through their bindable properties, or IsReadOnly through its CLR
 * setter, rebuilds the scroll content from scratch in BuildLayout. When ImagesSource is an
 * ObservableCollection, its Add, Remove and Replace events instead add or remove single item views
 * in the existing image stack. The outer grid stacks the scroller, two arrow images and two border
 * lines in one cell. ItemTemplate must be set before images arrive, because every item view is
 * created from it.
 */
using FFImageLoading.Forms;
using DalleVik.Portable.Controls.Buttons;
using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public partial class ImageScrollView : Grid
    {
        /// <summary>
        /// Created once; each BuildLayout replaces its Content with a new grid.
        /// </summary>
        readonly Xamarin.Forms.ScrollView scrollView;
        /// <summary>
        /// Created once and reused: each rebuild places this same instance into the new content
        /// grid. Its bindings read properties of this control because its BindingContext is this.
        /// </summary>
        readonly AyvriRideCell ayvriView;
        /// <summary>
        /// Null until the first BuildLayout, which is why the ViewHeight callback uses a
        /// null-conditional access.
        /// </summary>
        Grid twoPartScrollContent;
        ButtonSecondary photoButton;
        /// <summary>
        /// Created only when BuildLayout finds images. AddImagesToStack treats null here as the
        /// signal to run a full rebuild instead.
        /// </summary>
        StackLayout imageStack;
        /// <summary>
        /// A plain field, not bindable, so changing it does not rebuild views that already exist.
        /// </summary>
        DataTemplate itemTemplate;
        /// <summary>
        /// A plain field; the arrows still update because they bind to ShowArrows with this as
        /// their BindingContext, and the setter raises PropertyChanged.
        /// </summary>
        bool showArrows;
        /// <summary>
        /// Bound to the Command of the add-photos button, which exists only when the source is
        /// empty and IsReadOnly is false.
        /// </summary>
        public static readonly BindableProperty AddImagesCommandProperty
            = BindableProperty.Create(
                "AddImagesCommand",
                typeof(CommandEx),
                typeof(ImageScrollView), null, BindingMode.OneWay);

        /// <summary>
        /// Besides rebuilding the layout, this value reaches the Ayvri cell through its AyvriLink
        /// binding.
        /// </summary>
        public static readonly BindableProperty FlyByUrlProperty
            = BindableProperty.Create(
                "FlyByUrl",
                typeof(string),
                typeof(ImageScrollView), null, BindingMode.OneWay, null,
                (bindableObject, oldValue, newValue) => ((ImageScrollView)bindableObject).BuildLayout());

        /// <summary>
        /// The changed callback moves the collection-change handler from the old collection to the
        /// new one, then rebuilds.
        /// </summary>
        public static readonly BindableProperty ImagesSourceProperty
            = BindableProperty.Create(
                "ImagesSource",
                typeof(IEnumerable<ImageModel>),
                typeof(ImageScrollView), null, BindingMode.OneWay, null,
                (bindableObject, oldValue, newValue) =>
                {
                    var imageScrollView = (ImageScrollView)bindableObject;
                    // Unsubscribing keeps a collection that was swapped out from still adding or
                    // removing views here.
                    if (oldValue is System.Collections.ObjectModel.ObservableCollection<ImageModel> oldList)
                    {
                        oldList.CollectionChanged -= imageScrollView.ImagesSource_CollectionChanged;
                    }
                    // Only an ObservableCollection gives incremental updates; any other enumerable
                    // is read only when the layout is rebuilt.
                    if (newValue is System.Collections.ObjectModel.ObservableCollection<ImageModel> newList)
                    {
                        newList.CollectionChanged += imageScrollView.ImagesSource_CollectionChanged;
                    }
                    imageScrollView.BuildLayout();
                });
        /// <summary>
        /// There is no changed callback, so a value that arrives through a binding is stored
        /// without a rebuild. Only the CLR setter calls BuildLayout.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(
                "IsReadOnly",
                typeof(bool),
                typeof(ImageScrollView),
                false, BindingMode.OneWay, null);

        public static readonly BindableProperty OpenAyvriLinkCommandProperty
            = BindableProperty.Create(
                "OpenAyvriLinkCommand",
                typeof(CommandEx),
                typeof(ImageScrollView), null, BindingMode.OneWay);

        public static readonly BindableProperty AyvriStateProperty
            = BindableProperty.Create(
                "AyvriState",
                typeof(AyvriState),
                typeof(ImageScrollView), AyvriState.Unknown, BindingMode.OneWay);

        public static readonly BindableProperty TapImageCommandProperty
            = BindableProperty.Create(
                "TapImageCommand",
                typeof(CommandEx),
                typeof(ImageScrollView), null, BindingMode.OneWay);

        /// <summary>
        /// Defaults to true and binds two-way. Each change rebuilds the layout, because the Ayvri
        /// cell changes the column layout.
        /// </summary>
        public static readonly BindableProperty ShowAyvriProperty
            = BindableProperty.Create(
                "ShowAyvri",
                typeof(bool),
                typeof(ImageScrollView), true, BindingMode.TwoWay, null,
                (bindableObject, oldValue, newValue) => ((ImageScrollView)bindableObject).BuildLayout());

        /// <summary>
        /// Defaults to 75. Instead of rebuilding, the callback resizes the first row of the current
        /// content grid. Before the first build there is nothing to resize, and BuildLayout reads
        /// ViewHeight itself.
        /// </summary>
        public static readonly BindableProperty ViewHeightProperty
            = BindableProperty.Create(
                "ViewHeight",
                typeof(int),
                typeof(ImageScrollView), 75, BindingMode.OneWay, null,
                (bindableObject, oldValue, newValue) =>
                {
                    // The content grid has exactly one row, which BuildLayout creates from
                    // ViewHeight.
                    var row = ((ImageScrollView)bindableObject).twoPartScrollContent?.RowDefinitions.FirstOrDefault();
                    if (row != null)
                    {
                        row.Height = new GridLength((int)newValue);
                    }
                });

        /// <summary>
        /// Affects only BorderLine children of this outer grid, which are the two added in the
        /// constructor.
        /// </summary>
        public static readonly BindableProperty ShowBorderLinesProperty = BindableProperty.Create(
                "ShowBorderLines",
                typeof(bool),
                typeof(ImageScrollView),
                true,
                BindingMode.OneWay,
                propertyChanged: (bindableObject, oldValue, newValue) =>
                {
                    foreach (var view in ((ImageScrollView)bindableObject).Children.OfType<BorderLine>())
                    {
                        view.IsVisible = (bool)newValue;
                    }
                });

        /// <summary>
        /// Does not call BuildLayout, so the scroller stays empty until a property that rebuilds it
        /// changes. One star row and one star column put every child in cell 0,0, overlapping each
        /// other.
        /// </summary>
        public ImageScrollView()
        {
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ayvriView = new AyvriRideCell { BindingContext = this };
            ayvriView.SetBinding(AyvriRideCell.OpenAyvriLinkCommandProperty, nameof(OpenAyvriLinkCommand));
            ayvriView.SetBinding(AyvriRideCell.AyvriLinkProperty, nameof(FlyByUrl));
            ayvriView.SetBinding(AyvriRideCell.AyvriStateProperty, nameof(AyvriState));

            scrollView = new Xamarin.Forms.ScrollView { Orientation = ScrollOrientation.Horizontal };
            Children.Add(scrollView);

            var leftArrow = new CachedImage
            {
                Margin = new Thickness(3),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = false,
                Aspect = Aspect.AspectFit,
                HeightRequest = 25,
                WidthRequest = 25,
                DownsampleToViewSize = true,
                Source = "LeftScrollArrow.png",
                BindingContext = this
            };
            // The arrows are disabled, purely visual markers that the owner turns on or off
            // through ShowArrows.
            leftArrow.SetBinding(VisualElement.IsVisibleProperty, nameof(ShowArrows));

            // Rotating the left-arrow image by 180 degrees makes the right arrow from the same
            // asset.
            var rightArrow = new CachedImage
            {
                Rotation = 180,
                Margin = new Thickness(3),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = false,
                Aspect = Aspect.AspectFit,
                HeightRequest = 25,
                WidthRequest = 25,
                DownsampleToViewSize = true,
                Source = "LeftScrollArrow.png",
                BindingContext = this
            };
            rightArrow.SetBinding(VisualElement.IsVisibleProperty, nameof(ShowArrows));

            // Both arrows share the scroller's cell; their Start and End horizontal options pin
            // them to opposite edges over the content.
            Children.Add(leftArrow, 0, 0);
            Children.Add(rightArrow, 0, 0);
            // Reads ShowBorderLines at construction, which is the default true. Later changes go
            // through the property callback.
            Children.Add(new BorderLine { VerticalOptions = LayoutOptions.Start, IsVisible = ShowBorderLines });
            Children.Add(new BorderLine { VerticalOptions = LayoutOptions.End, IsVisible = ShowBorderLines });
        }

        /// <summary>
        /// Each setter below returns early on an equal value, so an unchanged assignment raises no
        /// notification and triggers no rebuild.
        /// </summary>
        public CommandEx AddImagesCommand
        {
            get { return (CommandEx)GetValue(AddImagesCommandProperty); }
            set
            {
                if (Equals(AddImagesCommand, value))
                {
                    return;
                }

                SetValue(AddImagesCommandProperty, value);
                OnPropertyChanged(nameof(AddImagesCommand));
            }
        }
        public string FlyByUrl
        {
            get { return (string)GetValue(FlyByUrlProperty); }
            set
            {
                // Ordinal comparison, so URLs differing only in letter case still count as a
                // change and rebuild the layout.
                if (string.Equals(FlyByUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(FlyByUrlProperty, value);
                OnPropertyChanged(nameof(FlyByUrl));
            }
        }

        public IEnumerable<ImageModel> ImagesSource
        {
            get { return (IEnumerable<ImageModel>)GetValue(ImagesSourceProperty); }
            set
            {
                // Assigning the same collection instance again is ignored. Its in-place edits
                // reach the control only through CollectionChanged.
                if (Equals(ImagesSource, value))
                {
                    return;
                }

                SetValue(ImagesSourceProperty, value);
                OnPropertyChanged(nameof(ImagesSource));
            }
        }
        public CommandEx OpenAyvriLinkCommand
        {
            get { return (CommandEx)GetValue(OpenAyvriLinkCommandProperty); }
            set
            {
                if (Equals(OpenAyvriLinkCommand, value))
                {
                    return;
                }

                SetValue(OpenAyvriLinkCommandProperty, value);
                OnPropertyChanged(nameof(OpenAyvriLinkCommand));
            }
        }

        public AyvriState AyvriState
        {
            get { return (AyvriState)GetValue(AyvriStateProperty); }
            set
            {
                if (AyvriState == value)
                {
                    return;
                }

                SetValue(AyvriStateProperty, value);
                OnPropertyChanged(nameof(AyvriState));
            }
        }
        public CommandEx TapImageCommand
        {
            get { return (CommandEx)GetValue(TapImageCommandProperty); }
            set
            {
                if (Equals(TapImageCommand, value))
                {
                    return;
                }

                SetValue(TapImageCommandProperty, value);
                OnPropertyChanged(nameof(TapImageCommand));
            }
        }

        /// <summary>
        /// Read each time an item view is created. AddImagesToStack calls CreateContent on it
        /// without a null check, so set it before any images are added.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get
            {
                return itemTemplate;
            }
            set
            {
                if (Equals(itemTemplate, value))
                {
                    return;
                }
                itemTemplate = value;
                OnPropertyChanged(nameof(ItemTemplate));
            }
        }
        public bool ShowArrows
        {
            get
            {
                return showArrows;
            }
            set
            {
                if (showArrows == value)
                {
                    return;
                }
                showArrows = value;
                OnPropertyChanged(nameof(ShowArrows));
            }
        }
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                if (IsReadOnly == value)
                {
                    return;
                }
                if (value == (bool)GetValue(IsReadOnlyProperty))
                {
                    return;
                }

                SetValue(IsReadOnlyProperty, value);
                // The rebuild runs before the notification, so listeners see the new layout
                // already in place.
                BuildLayout();
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public bool ShowAyvri
        {
            get { return (bool)GetValue(ShowAyvriProperty); }
            set
            {
                if (ShowAyvri == value)
                {
                    return;
                }

                SetValue(ShowAyvriProperty, value);
                OnPropertyChanged(nameof(ShowAyvri));
            }
        }

        public int ViewHeight
        {
            get { return (int)GetValue(ViewHeightProperty); }
            set
            {
                if (ViewHeight == value)
                {
                    return;
                }

                SetValue(ViewHeightProperty, value);
                OnPropertyChanged(nameof(ViewHeight));
            }
        }

        public bool ShowBorderLines
        {
            get => (bool)GetValue(ShowBorderLinesProperty);
            set
            {
                if (ShowBorderLines == value)
                {
                    return;
                }

                SetValue(ShowBorderLinesProperty, value);
                OnPropertyChanged(nameof(ShowBorderLines));
            }
        }
        /// <summary>
        /// Only invalidates the existing Ayvri cell's layout; when ShowAyvri is false the cell is
        /// not in the tree, so nothing is done.
        /// </summary>
        public void RedrawAyvri()
        {
            if (ShowAyvri)
            {
                ayvriView.InvalidateLayout();
            }
        }

        /// <summary>
        /// Always builds a fresh content grid, which is needed because the column set depends on
        /// three things: whether there are images, ShowAyvri and IsReadOnly. With images and Ayvri
        /// the columns are Star then Auto, with the Ayvri cell in column 0 and the stack in column
        /// 1. Empty and editable with Ayvri, they are Auto then Star, with the cell, then the box
        /// and button in column 1. Empty, read-only and without Ayvri, the grid has no children and
        /// shows only its gray background.
        /// </summary>
        void BuildLayout()
        {
            twoPartScrollContent = new Grid { BackgroundColor = ColorPalette.LightGray, ColumnSpacing = 0, RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = new GridLength(ViewHeight) } } };
            // The handler is attached to each new grid, so the Ayvri width is recalculated
            // whenever the new content is measured.
            twoPartScrollContent.SizeChanged += ScrollContentSizeChangedHandler;
            scrollView.Content = twoPartScrollContent;
            twoPartScrollContent.Children.Clear();
            // Any() enumerates the source, so an enumerable that can only be read once would
            // already be used up before AddImagesToStack reads it.
            if (ImagesSource != null && ImagesSource.Any())
            {
                imageStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(1, 0, 0, 0),
                    Spacing = 1
                };
                // imageStack is assigned just above, so this call appends the views rather than
                // recursing into BuildLayout.
                AddImagesToStack(ImagesSource);
                twoPartScrollContent.ColumnDefinitions = new ColumnDefinitionCollection();
                if (ShowAyvri)
                {
                    twoPartScrollContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    twoPartScrollContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    twoPartScrollContent.Children.Add(ayvriView, 0, 0);
                }
                else
                {
                    twoPartScrollContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                }
                // Column 1 is the Auto column when Ayvri is shown, so the stack takes its natural
                // width after the full-width Ayvri cell.
                twoPartScrollContent.Children.Add(imageStack, ShowAyvri ? 1 : 0, 0);
            }
            else
            {
                if (!IsReadOnly)
                {
                    photoButton = new ButtonSecondary()
                    {
                        Text = StringResources.AddPhotos,
                        Margin = new Thickness(12),
                        StyleId = "btnAddPhotos",
                        VerticalOptions = LayoutOptions.Center,
                        BindingContext = this
                    };
                    photoButton.SetBinding(Xamarin.Forms.Button.CommandProperty, nameof(AddImagesCommand));
                    var topBox = new BoxView()
                    {
                        BackgroundColor = ColorPalette.LightGray,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    twoPartScrollContent.ColumnDefinitions = new ColumnDefinitionCollection();
                    if (ShowAyvri)
                    {
                        // Here the Ayvri cell takes the Auto column and the add-photos area takes
                        // the Star column, the reverse of the layout with images.
                        twoPartScrollContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    }
                    twoPartScrollContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    if (ShowAyvri)
                    {
                        twoPartScrollContent.Children.Add(ayvriView, 0, 0);
                    }
                    // The box and the button share one cell; the box fills the cell with the gray
                    // background and the button sits centered on top.
                    twoPartScrollContent.Children.Add(topBox, ShowAyvri ? 1 : 0, 0);
                    twoPartScrollContent.Children.Add(photoButton, ShowAyvri ? 1 : 0, 0);
                }
                else
                {
                    if (ShowAyvri)
                    {
                        // A single star column holds only the Ayvri cell; there are no images and
                        // no button in this case.
                        twoPartScrollContent.ColumnDefinitions = new ColumnDefinitionCollection
                        {
                        new ColumnDefinition { Width = GridLength.Star }
                        };
                        twoPartScrollContent.Children.Add(ayvriView, 0, 0);
                    }
                }
            }
        }
        /// <summary>
        /// Runs after each content grid resize. It keeps the Ayvri cell exactly as wide as the
        /// visible scroll area, and skips the assignment when the width already matches.
        /// </summary>
        void ScrollContentSizeChangedHandler(object sender, EventArgs e)
        {
            // The star column of a horizontal scroll has no width of its own, so the Ayvri view takes the visible width.
            if (ShowAyvri && ayvriView.WidthRequest != scrollView.Width)
                ayvriView.WidthRequest = scrollView.Width;
        }

        /// <summary>
        /// New item views are appended to the end of the current stack in the order given.
        /// </summary>
        void AddImagesToStack(IEnumerable<ImageModel> images)
        {
            // When there is no stack yet, for example the first item added to a collection that
            // was empty, a full rebuild reads the whole ImagesSource, which already holds the new
            // item. Returning here avoids adding it twice.
            if (imageStack == null)
            {
                BuildLayout();
                return;
            }
            // A null list makes the expression null, which ?? turns into true, so null and empty
            // lists both return.
            if (!images?.Any() ?? true)
            {
                return;
            }

            foreach (var image in images)
            {
                // Templates whose content is not a BindableObject are skipped; each view that is
                // created gets its image as BindingContext.
                var view = ItemTemplate.CreateContent() as BindableObject;
                if (view != null)
                {
                    view.BindingContext = image;
                    imageStack.Children.Add((View)view);
                }
            }
        }
        /// <summary>
        /// Matches views to images through their BindingContext and removes the first view whose
        /// context equals each image.
        /// </summary>
        void RemoveImagesFromStack(IEnumerable<ImageModel> images)
        {
            if (!images?.Any() ?? true)
            {
                return;
            }

            foreach (var image in images)
            {
                // The context list is rebuilt for each image because every RemoveAt shifts later
                // indices. For example, with contexts [A,B,C], removing B finds index 1 and leaves
                // [A,C]; removing C next must then find index 1, not 2.
                var imageList = imageStack.Children.Select(c => c.BindingContext as ImageModel).ToList();
                var indexOfImage = -1;
                try
                {
                    indexOfImage = imageList.IndexOf(image);
                }
                catch
                {
                }
                // An image with no matching view is ignored, so removing an item that was never
                // shown changes nothing.
                if (indexOfImage > -1)
                {
                    imageStack.Children.RemoveAt(indexOfImage);
                }
            }
        }

        /// <summary>
        /// Only Add, Remove and Replace change the stack. Replace runs both branches: the old
        /// items' views are removed first, then views for the new items are appended.
        /// </summary>
        void ImagesSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // A null OldItems passes null, which RemoveImagesFromStack treats like an empty
                // list.
                RemoveImagesFromStack(e.OldItems?.Cast<ImageModel>().ToList());
            }
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                AddImagesToStack(e.NewItems?.Cast<ImageModel>().ToList());
            }
        }
    }
}
