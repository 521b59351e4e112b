/*
 * Builds a horizontal segmented selector with one equal-width grid column per entry of
 * SegmentsList, each holding a rounded background with a SkuButton on top, plus an optional badge
 * laid over the row. Assigning SegmentsList or IconsList rebuilds the whole layout through
 * LayoutControl, which adds the segments and then paints each one as selected or not. A tap goes
 * from the button's command through SetSelectedSegment to the SelectedSegment setter, which
 * repaints every segment and copies the index into the two-way bindable property.
 * SelectedSegmentChanged is raised only on that tap path. TintColor, badge count and selected
 * index are also exposed as bindable properties created in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Effects;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
    public class SegmentControl : ContentView, IEnableLogger
    {
        public const int SegmentHeightDefault = 30;
        static BindableProperty tintColorProperty;
        static BindableProperty badgeCountProperty;
        static BindableProperty selectedSegmentProperty;

        readonly IThreadInvocationHelper threadHelper;

        /// <summary>
        /// Row of segment cells, one column per segment; replaced by a new grid on every
        /// LayoutControl call and read by index in SetSelectedState.
        /// </summary>
        Grid buttonGrid;

        /// <summary>
        /// Created only when the control is built with hasBadge; the BadgeCount property callback
        /// writes its label text and visibility.
        /// </summary>
        Badge badge;

        bool hasBadge;
        bool hasIcons;
        List<string> iconsList;

        int segmentHeight;
        int? controlWidth;
        List<string> segmentsList;

        /// <summary>
        /// Starts at 0, so the first segment is drawn selected as soon as segments are built; -1 is
        /// accepted by the setter and leaves every segment unselected.
        /// </summary>
        int selectedSegment;

        bool hasRoundedCorners;
        bool colorIcons;
        bool autoFontSize;

        /// <summary>
        /// The options are fixed for the life of the control; nothing is laid out until
        /// SegmentsList (and IconsList when hasIcons is true) is assigned.
        /// </summary>
        public SegmentControl(bool hasBadge = false, int segmentHeight = SegmentHeightDefault, bool hasIcons = false,
            bool hasRoundedCorners = true, int? controlWidth = null, bool colorIcons = true, bool autoFontSize = false)
        {
            threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();

            this.hasBadge = hasBadge;
            this.hasIcons = hasIcons;
            this.hasRoundedCorners = hasRoundedCorners;
            this.segmentHeight = segmentHeight;
            this.controlWidth = controlWidth;
            this.colorIcons = colorIcons;
            this.autoFontSize = autoFontSize;

            iconsList = new List<string>();
            segmentsList = new List<string>();
            // Goes through the bindable property, whose change callback calls this setter again,
            // which then returns because the value is already equal.
            TintColor = ColorPalette.PrimaryAppColor;
        }

        void LayoutControl()
        {
            // && binds tighter than ||, so this returns when icons are expected but none are set
            // yet, or when there are no segments; callers can assign the two lists in either order
            // and the second assignment does the build.
            if (hasIcons && IconsList.Count <= 0 || SegmentsList.Count <= 0)
            {
                return;
            }

            buttonGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = segmentHeight,
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = new GridLength(segmentHeight) } }
            };

            // Every column is Star, so with 3 segments each column gets one third of the width.
            ColumnDefinitionCollection columns = new ColumnDefinitionCollection();
            foreach (string s in SegmentsList)
            {
                columns.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            buttonGrid.ColumnDefinitions = columns;

            HeightRequest = segmentHeight;

            // With a fixed width the control requests that width and each button later gets an
            // equal share of it; without one, both the grid and the control stretch to fill.
            if (controlWidth.HasValue)
            {
                WidthRequest = controlWidth.Value;
            }
            else
            {
                buttonGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
                HorizontalOptions = LayoutOptions.FillAndExpand;
            }

            VerticalOptions = LayoutOptions.Start;

            Padding = new Thickness(0, 0);

            // The button row and the badge share cell (0,0) of an outer grid, so the badge (End,
            // Start) sits over the top-right corner of the row.
            if (hasBadge)
            {
                Grid badgeableSegmentGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(segmentHeight) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };

                badge = new Badge
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    IsVisible = false
                };

                badgeableSegmentGrid.Children.Add(buttonGrid, 0, 0);
                badgeableSegmentGrid.Children.Add(badge, 0, 0);

                Content = badgeableSegmentGrid;
            }
            else
            {
                Content = buttonGrid;
            }

            // Segments must exist before selected states are painted, because SetSelectedStates
            // walks buttonGrid.Children.
            AddSegments();
            SetSelectedStates();
        }

        public static BindableProperty BadgeCountProperty => badgeCountProperty;

        public static BindableProperty TintColorProperty => tintColorProperty;

        public static BindableProperty SelectedSegmentProperty => selectedSegmentProperty;

        int _BadgeCount;

        /// <summary>
        /// The setter only stores and notifies; the badge label and visibility change only through
        /// the BadgeCountProperty callback.
        /// </summary>
        public int BadgeCount
        {
            get
            {
                return _BadgeCount;
            }

            set
            {
                if (_BadgeCount == value)
                {
                    return;
                }

                _BadgeCount = value;
                OnPropertyChanged(nameof(BadgeCount));
            }
        }

        public Color TintColor
        {
            get
            {
                return (Color)GetValue(TintColorProperty);
            }

            set
            {
                if (TintColor == value)
                {
                    return;
                }

                SetValue(TintColorProperty, value);
                OnPropertyChanged(nameof(TintColor));
            }
        }

        double _FontSize;

        /// <summary>
        /// Read when each SkuButton is created, so a change takes effect on existing segments only
        /// after the next rebuild.
        /// </summary>
        public double FontSize
        {
            get
            {
                return _FontSize;
            }

            set
            {
                if (_FontSize == value)
                {
                    return;
                }

                _FontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }

        public List<string> IconsList
        {
            get
            {
                return iconsList;
            }

            set
            {
                // Equals here compares references, so reassigning the same list instance does not
                // rebuild; a new list does.
                if (Equals(IconsList, value))
                {
                    return;
                }

                iconsList = value;
                LayoutControl();
                OnPropertyChanged(nameof(IconsList));
            }
        }

        public event EventHandler<int> SelectedSegmentChanged;

        /// <summary>
        /// Setting this from code repaints segments and updates the bindable property but does not
        /// raise SelectedSegmentChanged.
        /// </summary>
        public int SelectedSegment
        {
            set
            {
                if (selectedSegment == value)
                {
                    return;
                }

                // Out-of-range values are silently ignored; -1 is allowed and means no segment is
                // selected.
                if (value >= -1 && value < buttonGrid.Children.Count)
                {
                    selectedSegment = value;
                    OnPropertyChanged(nameof(SelectedSegment));
                    SetSelectedStates();

                    // Keeps the two-way binding in step; when this assignment starts from the
                    // bindable callback, the nested calls return early on equal values, so there
                    // is no loop.
                    SelectedSegmentBindable = value;
                }
            }

            get
            {
                return selectedSegment;
            }
        }

        /// <summary>
        /// Bindable mirror of SelectedSegment for XAML and view-model bindings, backed by
        /// SelectedSegmentProperty.
        /// </summary>
        public int SelectedSegmentBindable
        {
            set
            {
                if (SelectedSegmentBindable == value)
                {
                    return;
                }

                SetValue(SelectedSegmentProperty, value);
                OnPropertyChanged(nameof(SelectedSegmentBindable));
            }

            get
            {
                return (int)GetValue(SelectedSegmentProperty);
            }
        }

        public List<string> SegmentsList
        {
            get
            {
                return segmentsList;
            }

            set
            {
                if (Equals(SegmentsList, value))
                {
                    return;
                }

                segmentsList = value;
                LayoutControl();
                OnPropertyChanged(nameof(SegmentsList));
            }
        }

        /// <summary>
        /// Icons are matched to segments by position when any are present; the position decides
        /// which corners are rounded. With 3 segments: Left, Middle, Right; with one segment it is
        /// treated as Left.
        /// </summary>
        void AddSegments()
        {
            string segmentText = string.Empty;
            string segmentIconName = string.Empty;

            var segments = SegmentsList.ToArray();
            var iconsListFixedSize = IconsList.ToArray();

            for (int k = 0; k < segments.Length; k++)
            {
                segmentText = segments[k];
                segmentIconName = iconsListFixedSize.Length > 0 ? iconsListFixedSize[k] : string.Empty;

                if (k == 0)
                {
                    AddSegment(k, segmentText, SegmentType.SegmentLeft, segmentIconName);
                }
                else if (k == segments.Length - 1)
                {
                    AddSegment(k, segmentText, SegmentType.SegmentRight, segmentIconName);
                }
                else
                {
                    AddSegment(k, segmentText, SegmentType.SegmentMiddle, segmentIconName);
                }
            }
        }

        /// <summary>
        /// Maps the segment position to the four corner flags: the left end rounds only its left
        /// corners, the right end only its right corners, middle segments none. When
        /// hasRoundedCorners is false all four stay false.
        /// </summary>
        void AddSegment(int segmentId, string segmentText, SegmentType segmentType, string iconName = null)
        {
            var topLeftRounded = hasRoundedCorners;
            var bottomLeftRounded = hasRoundedCorners;
            var topRightRounded = hasRoundedCorners;
            var bottomRightRounded = hasRoundedCorners;

            if (hasRoundedCorners)
            {
                switch (segmentType)
                {
                    case SegmentType.SegmentLeft:
                        topRightRounded = false;
                        bottomRightRounded = false;
                        topLeftRounded = true;
                        bottomLeftRounded = true;
                        break;
                    case SegmentType.SegmentRight:
                        topRightRounded = true;
                        bottomRightRounded = true;
                        topLeftRounded = false;
                        bottomLeftRounded = false;
                        break;
                    default:
                        topRightRounded = false;
                        bottomRightRounded = false;
                        topLeftRounded = false;
                        bottomLeftRounded = false;
                        break;
                }
            }

            AddSegmentWithTextAndRoundedCorners(segmentId, segmentText, iconName, topLeftRounded, topRightRounded, bottomLeftRounded,
                bottomRightRounded);
        }

        /// <summary>
        /// Entry point for taps; the event fires only when the selection really changed.
        /// </summary>
        void SetSelectedSegmentAndFireEvent(int buttonId)
        {
            // On a repeated tap of the already selected segment, or an invalid id, the button is
            // repainted with the state that matches SelectedSegment, so tapping segment 1 while 1
            // is selected keeps it drawn selected.
            if (!SetSelectedSegment(buttonId))
            {
                SetSelectedState(buttonId, buttonId == SelectedSegment);

                return;
            }

            if (SelectedSegmentChanged != null)
            {
                SelectedSegmentChanged(this, SelectedSegment);
            }
        }

        /// <summary>
        /// Unlike the SelectedSegment setter this rejects -1, so a tap can never clear the
        /// selection.
        /// </summary>
        bool SetSelectedSegment(int buttonId)
        {
            if (buttonId < 0 || buttonId >= buttonGrid.Children.Count)
            {
                return false;
            }

            if (SelectedSegment == buttonId)
            {
                return false;
            }

            SelectedSegment = buttonId;

            return true;
        }

        void AddSegmentWithTextAndRoundedCorners(int segmentId, string segmentText, string iconName,
            bool topLeftRounded, bool topRightRounded, bool bottomLeftRounded, bool bottomRightRounded)
        {
            var skuButtonColorType = SkuButtonColorType.ThemedWhite;

            var skuButtonIconType = SkuButtonIconType.Left;

            // Selected and default text and font sizes are the same, so selection is shown by the
            // background and icon colors, not the text.
            var button = new SkuButton(skuButtonColorType, skuButtonIconType, autoFontSize:autoFontSize)
            {
                ButtonId = segmentId,
                TextDefault = StringExtensions.SkuCasing(segmentText),
                TextSelected = StringExtensions.SkuCasing(segmentText),
                FontSizeDefault = FontSize,
                FontSizeSelected = FontSize,
                IconFileName = iconName,
                ToggleType = SkuButtonToggleType.ToggleNoAnimation,
                ButtonHeight = segmentHeight,
                HeightRequest = segmentHeight,
                AutomationId = AutomationIdHelper.GetSegmentAutomationId(segmentText)
            };

            // Icon colors are copied from TintColor at build time; a later TintColor change
            // reaches only the backgrounds repainted in SetSelectedState.
            if (colorIcons)
            {
                button.IconColorDefault = TintColor;
                button.IconColorSelected = ColorPalette.White;
            }
            else
            {
                button.IconColorDefault = ColorPalette.Transparent;
                button.IconColorSelected = ColorPalette.Transparent;
            }

            if (controlWidth.HasValue)
            {
                // Integer division spreads the fixed width evenly: 300 / 4 gives 75 per button,
                // while 100 / 3 gives 33 each and leaves 1 unit unused.
                button.WidthRequest = controlWidth.Value / segmentsList.Count;
            }
            else
            {
                button.HorizontalOptions = LayoutOptions.FillAndExpand;
            }

            // The closure reads ButtonId at tap time, so the command reports the segment's column
            // index.
            button.Command = new CommandEx(() =>
            {
                SetSelectedSegmentAndFireEvent(button.ButtonId);
            });

            // The button itself is fully transparent; the BackgroundWithRoundedCorners behind it
            // supplies the visible fill and edge.
            button.BackgroundColorDefault = Color.Transparent;
            button.BackgroundColorSelected = Color.Transparent;
            button.BorderColorDefault = Color.Transparent;
            button.BorderColorSelected = Color.Transparent;

            button.Effects.Add(new TextAutoFontSizeEffect());

            var backgroundView = new BackgroundWithRoundedCorners(ColorPalette.White, topLeftRounded,
                topRightRounded, bottomLeftRounded, bottomRightRounded,
                TintColor, 5);
            backgroundView.HorizontalOptions = LayoutOptions.FillAndExpand;
            backgroundView.HeightRequest = segmentHeight;

            // Child order is relied on by SetSelectedState: background at index 0, button at index
            // 1, both stacked in one cell.
            var imageActivityView = new Grid
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(segmentHeight) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            imageActivityView.Children.Add(backgroundView, 0, 0);
            imageActivityView.Children.Add(button, 0, 0);

            // The segment id doubles as the grid column and as the index into buttonGrid.Children,
            // because segments are added in order starting at 0.
            buttonGrid.Children.Add(imageActivityView, segmentId, 0);
            // Children.Count is segmentId + 1 at this point, so the bounds check in
            // SetSelectedState passes for the cell just added.
            SetSelectedState(segmentId, segmentId == selectedSegment);
        }

        /// <summary>
        /// Casts assume the cell layout built in AddSegmentWithTextAndRoundedCorners; indexes past
        /// the last cell are ignored.
        /// </summary>
        void SetSelectedState(int indexer, bool isSelected)
        {
            if (buttonGrid.Children.Count <= indexer)
            {
                return;
            }

            var imageActivityView = buttonGrid.Children[indexer];
            var bgView = (Grid)imageActivityView;
            var backgroundView = (BackgroundWithRoundedCorners)bgView.Children[0];
            var buttonView = (SkuButton)bgView.Children[1];

            // Selected cells are filled with the tint color; unselected ones get a white fill,
            // while the second color stays the tint in both cases.
            if (isSelected)
            {
                backgroundView.UpdateColors(TintColor, TintColor);
            }
            else
            {
                backgroundView.UpdateColors(ColorPalette.White, TintColor);
            }

            buttonView.IsSelected = isSelected;
        }

        /// <summary>
        /// Repaints every segment against selectedSegment; with -1 none matches and all are drawn
        /// unselected.
        /// </summary>
        void SetSelectedStates()
        {
            for (int i = 0; i < buttonGrid.Children.Count; i++)
            {
                SetSelectedState(i, i == selectedSegment);
            }
        }

        /// <summary>
        /// Runs once before any instance exists, so the property accessors never return an unset
        /// field when instances use them.
        /// </summary>
        static SegmentControl()
        {
            // Defaults to green, but each instance overwrites it in its constructor; the callback
            // pushes the new value through the CLR setter, which returns on equal values.
            tintColorProperty = BindableProperty.Create("TintColor", typeof(Color), typeof(SegmentControl),
                Color.Green, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                {
                    var segmentControl = (SegmentControl)bindable;

                    segmentControl.TintColor = (Color)newValue;
                });

            badgeCountProperty = BindableProperty.Create("BadgeCount", typeof(int), typeof(SegmentControl), 0,
                BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
                {
                    var segmentControl = (SegmentControl)bindable;

                    segmentControl.BadgeCount = (int)newValue;

                    var badgeCount = newValue.ToString();

                    // Counts above nine are capped in the text, for example 12 shows as "9+"; 0 or
                    // less hides the badge.
                    if ((int)newValue > 9)
                    {
                        badgeCount = "9+";
                    }

                    segmentControl.badge.Label.Text = badgeCount;

                    segmentControl.badge.IsVisible = ((int)newValue > 0);
                });

            // Two-way binding: a value pushed from a binding is applied to SelectedSegment first,
            // which validates it and repaints, then to the bindable mirror, which returns early
            // when the value is already equal.
            selectedSegmentProperty = BindableProperty.Create("Text", typeof(int), typeof(SegmentControl), 0,
                BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
                {
                    var segmentControl = (SegmentControl)bindable;

                    segmentControl.SelectedSegment = (int)newValue;
                    segmentControl.SelectedSegmentBindable = (int)newValue;
                });
        }
    }
}
