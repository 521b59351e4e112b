/*
 * Shows electric vehicle readings as a table of rows, one per reading, each row's right-hand text
 * bound to one property of ElectricVehicleDashboardDetailsPageModel. All the work happens in the
 * constructor. It creates each cell with a fixed title, binds its CellRightDetailsProperty either
 * directly, through a UserUnitsConverter for values with user-selectable units, or through a
 * one-decimal string format. It then adds the cells to a single TableSection in display order and
 * makes that section the only content of a TableView. Values come from whatever BindingContext the
 * cells inherit from the page, since no context is assigned here.
 */
using System;
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using Xamarin.Forms.Xaml;
using DalleVik.Portable.Pages;
using Splat;
using System.Diagnostics;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// The page keeps no fields of its own; every value shown lives in the bound page model, so
    /// adding a reading means adding a model property plus a cell, a binding and a table.Add call
    /// below.
    /// </summary>
    public class ElectricVehicleDashboardDetailsPage : ContentPageBase, IEnableLogger
    {
        public ElectricVehicleDashboardDetailsPage()
        {
            // One untitled section holds every row; rows appear in the order of the Add calls
            // further down, not the order the cells are declared.
            var table = new TableSection();

            // Title is fixed text and only CellRightDetailsProperty is bound, so the title never
            // follows the model. The two text cells start with empty Details, while the numeric
            // ones below start with "0".
            var vehicleNameCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Vehicle Name", Details = string.Empty };
            // The lambda is only read as a property path, here VehicleName, so renaming the model
            // property keeps compiling and the path stays in step. A property without change
            // notification would not refresh the row.
            vehicleNameCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.VehicleName);
            var vehicleModelCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Vehicle Model", Details = string.Empty };
            vehicleModelCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.VehicleModel);
            var minEfficiencyCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Min Efficiency", Details = "0" };
            minEfficiencyCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.MinEfficiency);
            var maxEfficiencyCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Max Efficiency", Details = "0" };
            maxEfficiencyCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.MaxEfficiency);
            var efficiencyCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Efficiency", Details = "0" };
            efficiencyCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.Efficiency);
            var rangeCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Range", Details = "0" };
            // Range goes through a UserUnitsConverter for the MiKm unit kind with the "F1" format
            // argument and NumberAndUnits display, so the text shown comes from the converter
            // rather than the raw model value. Odometer uses the same settings.
            rangeCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.RangeCell, converter: new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.NumberAndUnits));
            var rpmCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "RPM", Details = "0" };
            rpmCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.RpmCell);
            var gearCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Gear", Details = "0" };
            gearCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.GearCell);
            var speedCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Speed", Details = "0" };
            // Speed uses the MphKph unit kind with "F0", asking the converter for no decimal
            // places, unlike range and odometer.
            speedCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.SpeedCell, converter: new UserUnitsConverter(UserUnits.MphKph, "F0", "", UserUnitsDisplay.NumberAndUnits));
            var breakSwitchCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Break Switch", Details = "0" };
            // RPM, gear and brake switch, like several later rows, have neither converter nor
            // format, so the model value is shown through its default string form.
            breakSwitchCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.BreakSwitchCell);
            var odometerCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Odometer", Details = "0" };
            odometerCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.OdometerCell, converter: new UserUnitsConverter(UserUnits.MiKm, "F1", "", UserUnitsDisplay.NumberAndUnits));
            var batteryVoltageCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Battery Voltage (V)", Details = "0" };
            batteryVoltageCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.BatteryVoltageCell);
            var batteryChargeCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Battery Charge (%)", Details = "0" };
            batteryChargeCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.BatteryChargeCell);
            var batteryCapacityCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Battery Capacity (Wh)", Details = "0" };
            batteryCapacityCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.BatteryCapacityCell);
            var electricalOutputCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Electrical Output (kW)", Details = "0" };
            // A stringFormat without a converter formats the raw value with one decimal, for
            // example 7.24 becomes "7.2"; the value is not unit-converted, which is why the unit
            // is written into the title instead. The pack current and pack voltage rows use the
            // same format.
            electricalOutputCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.ElectricalOutputCell, stringFormat: "{0:F1}");
            var motorTempCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Motor Temperature", Details = "0" };
            // Both temperature rows use the oFoC unit kind with "F0", so their unit is not put in
            // the title but left to the converter's NumberAndUnits output.
            motorTempCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.MotorTempCell, converter: new UserUnitsConverter(UserUnits.oFoC, "F0", "", UserUnitsDisplay.NumberAndUnits));
            var controllerTempCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Controller Temp", Details = "0" };
            controllerTempCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.ControllerTempCell, converter: new UserUnitsConverter(UserUnits.oFoC, "F0", "", UserUnitsDisplay.NumberAndUnits));
            var batteryPackCurrentCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Battery Pack Current (A)", Details = "0" };
            batteryPackCurrentCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.BatteryPackCurrentCell, stringFormat: "{0:F1}");
            var batteryPackVoltageCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Battery Pack Voltage (V)", Details = "0" };
            batteryPackVoltageCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.BatteryPackVoltageCell, stringFormat: "{0:F1}");
            var stateOfHealthCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "State of Health (%)", Details = "0" };
            stateOfHealthCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.StateOfHealthCell);
            var chargingStatusCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Charging Status", Details = "0" };
            chargingStatusCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.ChargingStatusCell);
            var chargeTimeRemainingCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "Charge Time Remaining (min)", Details = "0" };
            chargeTimeRemainingCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.ChargeTimeRemainingCell);
            var acEnergyUsedCell = new IconLabelLabelIconCell(string.Empty, string.Empty, false) { Title = "AC Energy Consumed (kWh)", Details = "0" };
            acEnergyUsedCell.SetBinding(IconLabelLabelIconCell.CellRightDetailsProperty, (ElectricVehicleDashboardDetailsPageModel vm) => vm.AcEnergyUsedCell);

            // The order of these Add calls is the on-screen order; a cell that is built and bound
            // above but never added here is never displayed.
            table.Add(vehicleNameCell);
            table.Add(vehicleModelCell);
            table.Add(minEfficiencyCell);
            table.Add(maxEfficiencyCell);
            table.Add(efficiencyCell);
            table.Add(rangeCell);
            table.Add(rpmCell);
            table.Add(gearCell);
            table.Add(speedCell);
            table.Add(breakSwitchCell);
            table.Add(odometerCell);
            table.Add(batteryVoltageCell);
            table.Add(batteryChargeCell);
            table.Add(batteryCapacityCell);
            table.Add(electricalOutputCell);
            table.Add(motorTempCell);
            table.Add(controllerTempCell);
            table.Add(batteryPackCurrentCell);
            table.Add(batteryPackVoltageCell);
            table.Add(stateOfHealthCell);
            table.Add(chargingStatusCell);
            table.Add(chargeTimeRemainingCell);
            table.Add(acEnergyUsedCell);

            // The TableRoot holds just this one section, and assigning it to Content is the last
            // step, after all cells and bindings exist.
            Content = new TableView
            {
                Root = new TableRoot
                {
                    table
                }
            };
        }
    }
}
