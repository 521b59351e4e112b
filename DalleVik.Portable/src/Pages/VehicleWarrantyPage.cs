/*
 * Builds the vehicle warranty screen in code, putting one of two layouts into Content through the
 * SelectedVehiclePage overrides. Without a vehicle, a grid holds a prompt whose plus button runs
 * the page model's add-vehicle command. With a vehicle, a stack holds one row per warranty item, a
 * disclaimer and a no-warranty notice. All three bind their visibility to
 * WarrantyListItemCollection through converters. The rows are built from the collection as it
 * stands when CreateStack runs, and later changes reach only the bindings.
 */
using System.ComponentModel;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages {
    public class VehicleWarrantyPage : SelectedVehiclePage {
        /// <summary>
        /// Used only as the uniform margin around the no-warranty notice.
        /// </summary>
        const int PagePadding = 15;

        /// <summary>
        /// Source of the commands and warranty items read while content is built.
        /// </summary>
        VehicleWarrantyPageModel pageModel;

        public VehicleWarrantyPage(VehicleWarrantyPageModel pageModel) : base(pageModel, "VehicleWarrantyPage") {
            BackgroundColor = ColorPalette.LightGray;
            // This is assigned after the base constructor returns, so the field is still null in
            // anything that constructor triggers.
            this.pageModel = pageModel;
            Title = StringResources.VehicleWarrantyPageTitle.SkuCasing();
        }

        public override void SetContentNoVehicle () {
            Content = CreateNoVehiclePageContent ();
        }

        public override void SetContentWithVehicle () {
            Content = CreateContent ();
        }


        /// <summary>
        /// The prompt sits in the Auto row, so its own height is taken first and the rest is split
        /// 30:70 between the star rows. For example, 1000 units left over place it 300 units from
        /// the top.
        /// </summary>
        Grid CreateNoVehiclePageContent()
        {
            var grid = new Grid
            {
                BackgroundColor = ColorPalette.LightGray,
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength (1, GridUnitType.Star)
                    }
                },
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength (30, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength (0, GridUnitType.Auto)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength (70, GridUnitType.Star)
                    }
                }
            };

            var stack = new LabelPlusButtonStack();
            // The text comes from binding path DescriptionLabelText on the inherited binding
            // context, while the button takes the model's command directly.
            stack.DescriptionLabel.SetBinding (Label.TextProperty, "DescriptionLabelText");
            stack.DescriptionLabel.AutomationId = "lblDescription";
            stack.PlusButton.Command = pageModel.AddVehicleCommand;
            stack.PlusButton.AutomationId = "btnAddVehicle";
            // Column 0, row 1 is the Auto row between the two star rows.
            grid.Children.Add (stack, 0, 1);

            return grid;
        }

        StackLayout CreateContent()
        {
            BackgroundColor = ColorPalette.LightGray;

            // Spacing 0 keeps the three sections flush, so only their own margins separate them.
            var contentStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0
            };

            // Order matters: the rows come first, then the disclaimer, then the notice.
            contentStack.Children.Add(CreateStack());
            contentStack.Children.Add(CreateDisclaimerLabel());
            contentStack.Children.Add(CreateNoWarrantyStack());
            return contentStack;
        }

        StackLayout CreateStack()
        {
            var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 0,
                BackgroundColor = ColorPalette.White
            };

            // One border line opens the list and another follows each row, so n items give n + 1
            // lines.
            stack.Children.Add(new BorderLine(true));

            foreach (WarrantyListItemModel model in pageModel.WarrantyListItemCollection)
            {
                var cell = new WrappableLabelLabelCell { CellOrientation = StackOrientation.Horizontal, Title = model.Title, Description = model.Description };
                // The item whose title equals WarrantyExtendedPlaceholder gets a tappable grid in
                // place of the cell's own view.
                if (model.Title == StringResources.WarrantyExtendedPlaceholder)
                {
                    // The two star columns split evenly whatever width is left after the Auto
                    // column sized to the icon and the grid's column spacing.
                    var tapGridLayout = new Grid
                    {
                        Padding = new Thickness(0, 10, 10, 10),
                        ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition
                            {
                                Width = GridLength.Star
                            },
                            new ColumnDefinition
                            {
                                Width = GridLength.Star
                            },
                            new ColumnDefinition
                            {
                                Width = GridLength.Auto
                            }
                        }
                    };

                    // Only the cell's two labels are reused and placed into the grid; the cell's
                    // view is never added for this item.
                    Label titleLabel = cell.TitleLabel;
                    Label descriptionLabel = cell.DescriptionLabel;
                    // With the margin cleared, the grid padding (0 left, 10 elsewhere) sets the
                    // label spacing.
                    descriptionLabel.Margin = 0;

                    ColorableImage exitIcon = new ColorableImage()
                    {
                        ColorableImageSource = new ColorableImageSource ("IconExitApp.png"),
                        TintColor = ColorPalette.IconGray
                    };

                    tapGridLayout.Children.Add(titleLabel, 0, 0);
                    tapGridLayout.Children.Add(descriptionLabel, 1, 0);
                    tapGridLayout.Children.Add(exitIcon, 2, 0);

                    // The recognizer sits on the whole grid, so a tap on either label or on the
                    // icon runs ShowExtendedWarrantyInformation.
                    var tapRecognizer = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                        Command = pageModel.ShowExtendedWarrantyInformation
                    };

                    tapGridLayout.GestureRecognizers.Add(tapRecognizer);
                    stack.Children.Add(tapGridLayout);
                }
                else
                {
                    stack.Children.Add(cell.View);
                }
                stack.Children.Add(new BorderLine(true));
            }

            // This is the same path and converter as the disclaimer, so the list and disclaimer
            // show or hide together.
            stack.SetBinding(IsVisibleProperty, "WarrantyListItemCollection", converter: new CollectionHasObjectsConverter());

            return stack;
        }

        StackLayout CreateNoWarrantyStack()
        {
            // The notice starts hidden, and the binding below then sets its visibility from the
            // collection.
            var vehicleNoWarranty = new IconLabelStack
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                Margin = PagePadding,
                Icon =
                {
                    ColorableImageSource = new ColorableImageSource("DalleVik.Portable.Resources.MaintenanceRecordIconBattery.png"),
                    TintColor = ColorPalette.IconGray
                },
                DescriptionLabel =
                {
                    FontFamily = CustomFontFamily.DefaultLabel,
                }
            };

            vehicleNoWarranty.DescriptionLabel.TextColor = ColorPalette.IconGray;
            vehicleNoWarranty.DescriptionLabel.SetBinding(Label.TextProperty, "NoVehicleWarrantyText");


            // This binding uses a different converter from the list and disclaimer, so the
            // notice's visibility is decided separately from theirs.
            vehicleNoWarranty.SetBinding(IsVisibleProperty, "WarrantyListItemCollection", converter: new CollectionNullOrEmptyConverter<WarrantyListItemModel>());

            return vehicleNoWarranty;
        }

        Label CreateDisclaimerLabel()
        {
            // The text is a fixed resource string, and only its visibility follows the collection.
            var label = new Label
            {
                Text = StringResources.WarrantyPromoCoverage,
                Margin = 20,
                FontSize = FontHelper.Small,
                TextColor = ColorPalette.Gray
            };

            label.SetBinding(IsVisibleProperty, "WarrantyListItemCollection", converter: new CollectionHasObjectsConverter());

            return label;
        }
    }
}
