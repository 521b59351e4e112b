/*
 * Builds a Xamarin.Forms page for adding or editing a vehicle in two stages: first the name and
 * VIN with instruction text, then model, year, color and, for some VINs, a vehicle-type picker.
 * The constructor sets up the toolbar and listens for the page model's ReadyForAllFields change.
 * OnAppearing builds the whole form only on the first appearance. ConfigureConditionalLayout is
 * shared by both paths: it points the Next/Done toolbar item at the VIN lookup or save command.
 * Once the form exists and the model is ready, it also swaps the instruction overlay for the
 * second table section.
 */
using System;
using System.Linq;
using System.Collections.Generic;


using Xamarin;
using Xamarin.Forms;
using XLabs;
using XLabs.Platform.Services;
using XLabs.Platform.Device;
using DalleVik.Portable.PageModels;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace DalleVik.Portable.Pages
{
    public class VehicleEditPage : ContentPage
    {
        /// <summary>
        /// Shown for every SKU as the first line of the instruction overlay, above the SKU-specific
        /// header and message.
        /// </summary>
        const string VinInstructionMessage = "To get started, locate the Vehicle Identification Number (VIN).  This lets us display information about your vehicle such as warranty, service records, and recalls.";

        /// <summary>
        /// The picker's items are added in this list's order, so a picker index is also an index
        /// into this list; reordering entries changes which type each index maps to.
        /// </summary>
        readonly List<Tuple<VehicleType, string>> vehicleTypes;
        string vinInstructionsHeader;
        string vinInstructionsMessage;

        VehicleEditPageModel pageModel;

        TableSection secondarySectionKnownVin, secondarySectionUnknownVin;
        IDisplay display;
        TableRoot tableRoot;
        AbsoluteLayout pageLayout;
        Picker vehicleImagePicker;
        StackLayout instructionLayout;
        /// <summary>
        /// OnAppearing runs every time the page is shown, so this flag keeps the form from being
        /// rebuilt and rebound on later appearances.
        /// </summary>
        bool firstAppearing = true;
        ToolbarItem nextDoneItem;
        string placeHolderText;

        public VehicleEditPage(VehicleEditPageModel pageModel, IDisplay display)
        {
            this.pageModel = pageModel;
            this.display = display;

            vehicleTypes = new List<Tuple<VehicleType, string>>();
            vehicleTypes.Add(new Tuple<VehicleType, string>(VehicleType.ORV, "Off-Road Vehicle"));
            vehicleTypes.Add(new Tuple<VehicleType, string>(VehicleType.SnowGeneric, "Snowmobile"));
            vehicleTypes.Add(new Tuple<VehicleType, string>(VehicleType.GEM, "Electric Vehicle"));
            vehicleTypes.Add(new Tuple<VehicleType, string>(VehicleType.Motorcycle, "Motorcycle"));
            vehicleTypes.Add(new Tuple<VehicleType, string>(VehicleType.Other, "Other"));

            var cancelItem = new ToolbarItem
            {
                Text = "Cancel",
                Priority = 0
            };
            // Cancel uses Priority 0, which ConfigureConditionalLayout relies on when it finds the
            // Next/Done item by Priority 1.
            cancelItem.SetBinding(MenuItem.CommandProperty, (VehicleEditPageModel vm) => vm.CancelCommand);
            this.ToolbarItems.Add(cancelItem);

            // At this point tableRoot is still null, so only the toolbar item is configured; the
            // section and overlay handling is left to OnAppearing.
            ConfigureConditionalLayout();

            // Re-runs the toolbar and layout switch whenever the model raises PropertyChanged for
            // ReadyForAllFields; other property names are ignored.
            this.pageModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "ReadyForAllFields")
                {
                    ConfigureConditionalLayout();
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (firstAppearing)
            {
                firstAppearing = false;

                // The platform-specific top padding is 0 on every platform here, so only the
                // 5-unit bottom padding has an effect.
                Padding = new Thickness(0, Device.OnPlatform<int>(0, 0, 0), 0, 5);

                this.SetBinding(ContentPage.TitleProperty, (VehicleEditPageModel pm) => pm.Title);


                #region VIN Form
                var stackVin = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.Fill
                };

                // The screen width in device-independent units is passed to each input cell.
                var screenWidth = display.DipWidth();

                var vinCell = new InputCellText(screenWidth, "txtVinNumber") { Title = "VIN", Placeholder = "5ASAK27492F030144"};
                vinCell.SetBinding(InputCellText.CellInputProperty, (VehicleEditPageModel v) => v.Vehicle.Vin);

                var nicknameCell = new InputCellText(screenWidth, "txtNickname") { Title = "Name", Placeholder = "Name" };
                nicknameCell.SetBinding(InputCellText.CellInputProperty, (VehicleEditPageModel v) => v.Vehicle.Name);

                this.placeHolderText = String.Empty;
                // The model placeholder depends on the app SKU; any SKU not listed falls back to a
                // generic hint.
                switch (AppConfig.AppSku)
                {
                    case AppSku.GEM: { placeHolderText = "Gem e2"; break; }
                    case AppSku.ORV: { placeHolderText = "RZR 1000"; break; }
                    case AppSku.IND: { placeHolderText = "Indian Scout"; break; }
                    case AppSku.SNO: { placeHolderText = "Rensaren Rush"; break; }
                    case AppSku.VIC: { placeHolderText = "Gunner"; break; }
                    default: { placeHolderText = "Vehicle Type"; break; }
                }

                var modelCell = new InputCellText(screenWidth, "txtModel") { Title = "Model", Placeholder = placeHolderText };
                modelCell.SetBinding(InputCellText.CellInputProperty, (VehicleEditPageModel v) => v.Vehicle.Model);

                // The embedded newline splits the title over two lines.
                var yearCell = new InputCellNumber(screenWidth, "txtModelYear") { Title = "Model\nYear", Placeholder = "2015" };
                yearCell.SetBinding(InputCellNumber.CellNumberProperty, (VehicleEditPageModel v) => v.Vehicle.ModelYear);

                var colorCell = new InputCellText(screenWidth, "txtColor") { Title = "Color", Placeholder = "White" };
                colorCell.SetBinding(InputCellText.CellInputProperty, (VehicleEditPageModel v) => v.Vehicle.Color);

                vehicleImagePicker = new Picker
                {
                    Title = "Vehicle Type",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    StyleId = "pickerVehicle"
                };

                var vehicleTypeLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(25, 0, 0, 0),
                    Children =
                    {
                        new Label()
                        {
                            Text = "Vehicle Type",
                            FontSize = Device.GetNamedSize(NamedSize.Small, this),
                            TextColor = ColorPalette.PrimaryAppColor,
                            VerticalOptions = LayoutOptions.Center
                        },
                        vehicleImagePicker
                    }
                };

                // Wraps the label and picker in a ViewCell so the picker can sit in a TableSection
                // with the input cells.
                var vehicleImageCell = new ViewCell { View = vehicleTypeLayout };

                foreach (var vehicleType in vehicleTypes)
                {
                    vehicleImagePicker.Items.Add(vehicleType.Item2);
                }

                // we need the page model data populated before setting the picker so wait for finished nav
                pageModel.OnNavigatedToStatus.ContinueWith(_ =>
                {
                    // Runs once page-model navigation has finished, so the vehicle's type is known
                    // before the picker is set. The continuation is given the UI thread's scheduler,
                    // so the picker is changed on the UI thread.
                    if (pageModel.Vehicle.VehicleType.HasValue)
                    {
                        // VehicleType is nullable, and the comparison is only reached when it has
                        // a value; an unlisted type yields null and leaves the picker unselected.
                        var vehicleTypePair = vehicleTypes.FirstOrDefault(t => t.Item1 == pageModel.Vehicle.VehicleType);
                        if (vehicleTypePair != null)
                        {
                            var vehicleTypeIndex = vehicleTypes.IndexOf(vehicleTypePair);
                            // Setting SelectedIndex here also raises SelectedIndexChanged, which
                            // writes the same type back to the vehicle.
                            vehicleImagePicker.SelectedIndex = vehicleTypeIndex;
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

                vehicleImagePicker.SelectedIndexChanged += (sender, args) =>
                {
                    // An index of -1 means nothing is selected; the vehicle is then given
                    // VehicleType.Other instead of being left without a type.
                    if (vehicleImagePicker.SelectedIndex == -1)
                    {
                        // user didn't pick an image, so default to something.
                        pageModel.Vehicle.VehicleType = VehicleType.Other;
                    }
                    else
                    {
                        // Maps the index back through vehicleTypes; for example, index 2 gives
                        // VehicleType.GEM.
                        pageModel.Vehicle.VehicleType = vehicleTypes[vehicleImagePicker.SelectedIndex].Item1;
                    }
                };

                // The same cell instances appear in both secondary sections; only one of the two
                // is added to the table at a time. The known-VIN section has no vehicle-type
                // picker.
                secondarySectionKnownVin = new TableSection(string.Empty)
                {
                    modelCell,
                    yearCell,
                    colorCell
                };

                // Used when the VIN is not a Rensaren VIN; it adds the vehicle-type picker after
                // the color cell.
                secondarySectionUnknownVin = new TableSection(string.Empty)
                {
                    modelCell,
                    yearCell,
                    colorCell,
                    vehicleImageCell
                };

                // This first section, with name and VIN, is always shown; a secondary section is
                // appended to this root once all fields are ready.
                tableRoot = new TableRoot("Title")
                    {
                        new TableSection(string.Empty)
                        {
                            nicknameCell,
                            vinCell
                        }
                    };

                var tableView = new TableView()
                {
                    Intent = TableIntent.Form,
                    Root = tableRoot
                };

                var deleteButton = new Button
                {
                    Text = StringResources.DeleteVehicleButton.SkuCasing(),
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    StyleId = "btnDeleteVehicle"
                };
                deleteButton.SetBinding(Button.CommandProperty, (VehicleEditPageModel v) => v.DeleteVehicleCommand);
                // Visibility follows the model's DeleteIsVisible, so the button can stay in the
                // layout and only be hidden.
                deleteButton.SetBinding(VisualElement.IsVisibleProperty, (VehicleEditPageModel v) => v.DeleteIsVisible);

                var vinInstructionsMessageLabel = new Label { Text = VinInstructionMessage, FontAttributes = FontAttributes.Bold , BackgroundColor = ColorPalette.Transparent };

#endregion

                // Only the GEM SKU has its own VIN location text; every other SKU sets empty
                // strings, so its two labels show nothing under the shared message.
                switch (AppConfig.AppSku)
                {
                    case AppSku.GEM:
                        {
                            this.vinInstructionsMessage = "The VIN is on the manufacturer’s label, located on the left rear section of the roof panel.";
                            this.vinInstructionsHeader = "For Gem Vehicles";
                            break;
                        }
                    case AppSku.ORV:
                        {
                            this.vinInstructionsMessage = String.Empty;
                            this.vinInstructionsHeader = String.Empty;
                            break;
                        }
                    case AppSku.IND:
                        {
                            this.vinInstructionsMessage = String.Empty;
                            this.vinInstructionsHeader = String.Empty;
                            break;
                        }
                    case AppSku.SNO:
                        {
                            this.vinInstructionsMessage = String.Empty;
                            this.vinInstructionsHeader = String.Empty;
                            break;
                        }
                    case AppSku.VIC:
                        {
                            this.vinInstructionsMessage = String.Empty;
                            this.vinInstructionsHeader = String.Empty;
                            break;
                        }
                    default:
                        {
                            this.vinInstructionsMessage = String.Empty;
                            this.vinInstructionsHeader = String.Empty;
                            break;
                        }
                }

                var vinInstructionsHeaderLabel = new Label
                {
                    Text = this.vinInstructionsHeader,
                    FontAttributes = FontAttributes.Italic,
                    BackgroundColor = ColorPalette.Transparent
                };

                var vinInstructionsInstructionLabel = new Label
                {
                    Text = this.vinInstructionsMessage,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = ColorPalette.Transparent
                };


                // The overlay shown while only name and VIN are being collected; it is removed
                // once all fields are ready.
                instructionLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Padding = new Thickness(8, 8),
                    Children =
                    {
                        // instruction text
                        vinInstructionsMessageLabel,
                        vinInstructionsHeaderLabel,
                        vinInstructionsInstructionLabel
                    }
                };

                // Holds the delete button below the table.
                var opaqueLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Padding = new Thickness(8, 8),
                    Children =
                    {
                        deleteButton
                    }
                };

                stackVin.Children.Add(tableView);
                stackVin.Children.Add(opaqueLayout);

                pageLayout = new AbsoluteLayout();
                // Proportional bounds (0, 0, 1, 1) make the form fill the whole AbsoluteLayout.
                AbsoluteLayout.SetLayoutFlags(stackVin, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(stackVin, new Rectangle(0, 0, 1, 1));

                AbsoluteLayout.SetLayoutFlags(instructionLayout, AbsoluteLayoutFlags.None);
                // The overlay is placed at a fixed y of 132 units with its own size, so it is
                // drawn over the form below the first table section.
                AbsoluteLayout.SetLayoutBounds(instructionLayout, new Rectangle(0, 132, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

                pageLayout.Children.Add(stackVin);

                // Picks the starting state: with all fields ready, the matching secondary section
                // is shown and the overlay is never added; otherwise only the overlay is shown.
                if (pageModel.ReadyForAllFields)
                {
                    if (pageModel.RensarenVin)
                    {
                        tableView.Root.Add(secondarySectionKnownVin);
                    }
                    else
                    {
                        tableView.Root.Add(secondarySectionUnknownVin);
                    }
                }
                else
                {
                    pageLayout.Children.Add(instructionLayout);
                }

                this.Content = pageLayout;
            }
        }

        /// <summary>
        /// Keeps the Next/Done toolbar item in step with ReadyForAllFields and, once the form has
        /// been built, shows the second stage of fields.
        /// </summary>
        void ConfigureConditionalLayout()
        {
            // On the first call the item is created and added; later calls find it again among the
            // toolbar items by its Priority of 1.
            if (nextDoneItem == null)
            {
                nextDoneItem = new ToolbarItem
                {
                    Priority = 1,
                    StyleId = "toolbarDone"
                };

                this.ToolbarItems.Add(nextDoneItem);
            }
            else
            {
                nextDoneItem = this.ToolbarItems.FirstOrDefault(tb => tb.Priority == 1);
            }

            nextDoneItem.Text = pageModel.ReadyForAllFields ? "Done" : "Next";
            // Replaces the StyleId set when the item was created, so the item ends up with this id
            // in both states.
            nextDoneItem.StyleId = "btnNextDone";

            // Before all fields are ready the button runs the VIN lookup; after that it saves the
            // vehicle.
            if (pageModel.ReadyForAllFields)
            {
                nextDoneItem.SetBinding(MenuItem.CommandProperty, (VehicleEditPageModel vm) => vm.SaveVehicleCommand);
            }
            else
            {
                nextDoneItem.SetBinding(MenuItem.CommandProperty, (VehicleEditPageModel vm) => vm.VinLookupCommand);
            }

            // The tableRoot check skips this block during the constructor call, before OnAppearing
            // has built the form.
            if (pageModel.ReadyForAllFields && tableRoot != null)
            {
                if (pageModel.RensarenVin)
                {
                    this.tableRoot.Add(secondarySectionKnownVin);
                }
                else
                {
                    this.tableRoot.Add(secondarySectionUnknownVin);
                }
                // Removes the instruction overlay so it no longer covers the newly added fields.
                pageLayout.Children.Remove(instructionLayout);
            }
        }
    }
}
