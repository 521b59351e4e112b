/*
 * Builds a list cell for an event. The cell is a grid with three columns: a 117-unit snapshot
 * image column, a 1-unit column holding a vertical border line, and a star column holding two
 * stacks. The top stack shows the event name and host, and the bottom stack shows a date. The
 * image, labels and automation id all bind to paths under "TModelBase" on the cell's binding
 * context. The constructor then chooses the framing. In the SLG SKU outside a list view, the cell
 * gets a drop shadow and no bottom border. Otherwise it gets an optional full-width bottom border
 * line.
 */
using System;
using FFImageLoading.Forms;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DalleVik.Portable.Controls
{
    public class EventCell : Xamarin.Forms.ViewCell
    {
        /// <summary>
        /// Used as both the width and the height of the circle icon laid over the snapshot image.
        /// </summary>
        public const int IconSize = 20;

        Xamarin.Forms.Grid container;
        /// <summary>
        /// Raises PropertyChanged only when a different grid reference is assigned. The constructor
        /// assigns it once.
        /// </summary>
        public Xamarin.Forms.Grid Container
        {
            get
            {
                return container;
            }
            private set
            {
                if (container == value)
                {
                    return;
                }

                container = value;
                OnPropertyChanged();
            }
        }

        CachedImage image;

        public EventCell(bool isUsedOutsideOfListView = false, bool useBottomBorder = true)
        {
            AutomationId = "eventCell";

            Container = new Xamarin.Forms.Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection{
                    new ColumnDefinition{
                        // Column 0 is the fixed image column, column 1 is the 1-unit border
                        // column, and column 2 takes all remaining width.
                        Width = new GridLength(117, GridUnitType.Absolute)
                    },
                    new ColumnDefinition{
                        Width = new GridLength(1, GridUnitType.Absolute)
                    },
                    new ColumnDefinition{
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                },
                RowDefinitions = new RowDefinitionCollection{
                    new RowDefinition{
                        // Row 0 takes all the height. Row 1 is a 1-unit row reserved for the
                        // bottom border line.
                        Height = new GridLength(1, GridUnitType.Star)
                    },
                    new RowDefinition{
                        Height = new GridLength(1, GridUnitType.Absolute)
                    }
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = ColorPalette.White
            };

            // Create image
            image = ModelWithLocationViewCellsSharedUI.CreateSnapshotImage();
            // Binds to the whole model, and the converter picks the smallest cover image size. The
            // fallback and null values show the placeholder map icon when the path fails or yields
            // null.
            var sourceBinding = new Binding("TModelBase", converter: new EventCoverImageConverter(), converterParameter: CoverImageSize.Smallest)
            {
                FallbackValue = "IconPlaceholderMap.png",
                TargetNullValue = "IconPlaceholderMap.png"
            };

            image.SetBinding(CachedImage.SourceProperty, sourceBinding);

            // The circle icon is added to this same cell later, so it draws on top of the image.
            Container.Children.Add(image, 0, 0);

            var borderLine = new BorderLine(false)
            {
                AutomationId = "snapshotImageBorderLine",
                HorizontalOptions = LayoutOptions.Start
            };
            Container.Children.Add(borderLine, 1, 0);

            Container.Children.Add(ModelWithLocationViewCellsSharedUI.CreateCircleIcon("IconEventCircle.png", Color.White, ColorPalette.PrimaryAppColor, IconSize, IconSize, 0), 0, 0);
            // Add stack to hold activity name and hosted by
            Container.Children.Add(CreateNameAndHostStack(), 2, 0);
            // Both stacks share cell (2,0). The name stack is held near the top by its 15-unit top
            // margin, and the stats stack ends at the bottom with a 20-unit bottom margin.
            Container.Children.Add(CreateMeasurementStats(), 2, 0);

            // Both conditions must hold. Any other case falls through to the bottom-border choice.
            if (isUsedOutsideOfListView && AppConfig.AppSku == AppSku.SLG)
            {
                // Leaves a single-row grid, since no bottom border is added in this branch.
                Container.RowDefinitions.RemoveAt(1);
                // On Android the shadow effect goes on the grid itself. On other platforms the
                // grid is nested in a border container, and the effect goes on that container
                // instead.
                if (Xamarin.Forms.Device.RuntimePlatform == Device.Android)
                {
                    Container.Effects.Add(ModelWithLocationViewCellsSharedUI.CreateLayoutDropShadowEffect());
                    View = Container;
                }
                else
                {
                    var containerForShadow = ModelWithLocationViewCellsSharedUI.CreateContainerBorderForDropShadow();
                    containerForShadow.Children.Add(Container, 0, 0);
                    containerForShadow.Effects.Add(ModelWithLocationViewCellsSharedUI.CreateLayoutDropShadowEffect());
                    View = containerForShadow;
                }
            }
            else if (useBottomBorder)
            {
                var bottomBorderLine = new BorderLine(true);

                Container.Children.Add(bottomBorderLine, 0, 1);

                // The span equals the column count of three, so the line crosses the image, the
                // divider and the text columns.
                Grid.SetColumnSpan(bottomBorderLine, Container.ColumnDefinitions.Count);
                View = Container;
            }
            else
            {
                // Row 1 stays in the grid here but holds no child.
                View = Container;
            }
        }

        View CreateMeasurementStats()
        {
            // A 20 by 20 event icon tinted black, with a 10-unit right margin that separates it
            // from the date text.
            var typeImage = new ColorableImage
            {
                ColorableImageSource = new ColorableImageSource("IconEvent.png"),
                TintColor = ColorPalette.Black,
                WidthRequest = 20,
                HeightRequest = 20,
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End
            };

            var dateTimeValueLabel = CreateLabel();
            // Overrides the NoWrap set by CreateLabel, so a long date wraps instead of being cut
            // off.
            dateTimeValueLabel.LineBreakMode = LineBreakMode.WordWrap;
            dateTimeValueLabel.AutomationId = "lblDateValue";
            // The converter receives the whole model and is configured with IncludeEndDateTime set
            // to false.
            dateTimeValueLabel.SetBinding(Label.TextProperty, "TModelBase", converter: new EventToCommunityDateTimeConverter { IncludeEndDateTime = false });

            var measurementStatsStack = new StackLayout
            {
                Children =
                {
                    typeImage,
                    dateTimeValueLabel
                },
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(15, 0, 0, 20),
                Spacing = 2
            };

            return measurementStatsStack;
        }

        /// <summary>
        /// Shared body-text styling for a label: black, no wrapping, filling vertical space, with
        /// text aligned to the bottom edge.
        /// </summary>
        Label CreateLabel()
        {
            var label = new Label
            {
                FontSize = FontHelper.BodyText
            };

            label.TextColor = ColorPalette.Black;
            label.LineBreakMode = LineBreakMode.NoWrap;
            label.VerticalOptions = LayoutOptions.FillAndExpand;

            label.VerticalTextAlignment = TextAlignment.End;

            return label;
        }

        static View CreateNameAndHostStack()
        {
            var label = new StackLayout
            {
                AutomationId = "nameAndHostStack",
                Margin = new Thickness(15, 15, 0, 0),
                Spacing = 2,
                Children =
                {
                    CreateEventNameLabel(),
                    CreateEventHostedByLabel()
                }
            };

            return label;
        }

        static View CreateEventNameLabel()
        {
            // Constructed with maxRows set to 2, and it wraps by word within that limit.
            var label = new ExtendedLabel(maxRows: 2)
            {
                FontSize = FontHelper.BodyText
            };

            label.TextColor = ColorPalette.Black;
            label.LineBreakMode = LineBreakMode.WordWrap;

            label.SetBinding(Label.TextProperty, "TModelBase.Name");
            // The automation id varies per item. The converter combines the model's Guid with the
            // "lblRideName" parameter.
            label.SetBinding(AutomationIdProperty, new Binding("TModelBase.Guid",
                converter: new AutomationIdGuidConverter(), converterParameter: "lblRideName"));

            return label;
        }

        static View CreateEventHostedByLabel()
        {
            var label = new Label
            {
                FontSize = FontHelper.LabelText,
                TextColor = ColorPalette.TextGray,
                AutomationId = "lblHostedBy"
            };

            // The creator name is inserted after the HostedBy resource text and one space.
            label.SetBinding(Label.TextProperty, "TModelBase.CreatedByName", stringFormat: StringResources.HostedBy + " {0}");

            return label;
        }
    }
}
