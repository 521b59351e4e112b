/*
 * Backs a popup shown when an item sent to a vehicle display clashes with an existing name. On
 * navigation it takes the item, which may be a planned ride, a waypoint or a ride recording, and
 * fills DataName and a localized title naming that kind of item. Replace pushes the item as it is.
 * Keep Both asks the display service for a non-duplicate name derived from DataName and pushes the
 * item under that name. Cancel closes without pushing, and each push command closes the popup once
 * its work is done.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class VehicleDisplayNameConflictPopupModel : PopupPageModelBase
    {
        readonly IVehicleDisplayService vehicleDisplayService;
        ModelBase dataObject;
        string conflictTitle;
        string dataName;

        public VehicleDisplayNameConflictPopupModel(IVehicleDisplayService vehicleDisplayService)
        {
            this.vehicleDisplayService = vehicleDisplayService;
        }

        public string ConflictTitle
        {
            get { return conflictTitle; }
            set { Set(() => ConflictTitle, ref conflictTitle, value); }
        }

        public string DataName
        {
            get { return dataName; }
            set { Set(() => DataName, ref dataName, value); }
        }

        public CommandEx CancelButtonCommand
        {
            get
            {
                // A new command object is built on every read of the property, which is also true
                // for the two commands below.
                return new CommandEx(() =>
                {
                    ClosePopup();
                });
            }
        }

        public CommandEx KeepBothButtonCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    // Types are tested in the same order as in OnNavigatedTo. Any other ModelBase,
                    // or a null one, pushes nothing, but the popup still closes.
                    if (dataObject is PlannedRide)
                    {
                        await PushToIviWithNewName(dataObject as PlannedRide);
                    }
                    else if (dataObject is Waypoint)
                    {
                        await PushToIviWithNewName(dataObject as Waypoint);
                    }
                    else if (dataObject is RideRecording)
                    {
                        await PushToIviWithNewName(dataObject as RideRecording);
                    }
                    ClosePopup();
                });
            }
        }

        public CommandEx ReplaceButtonCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    if (dataObject is PlannedRide)
                    {
                        await vehicleDisplayService.PushItemToVehicle(dataObject as PlannedRide);
                    }
                    else if (dataObject is Waypoint)
                    {
                        await vehicleDisplayService.PushItemToVehicle(dataObject as Waypoint);
                    }
                    else if (dataObject is RideRecording)
                    {
                        await vehicleDisplayService.PushItemToVehicle(dataObject as RideRecording);
                    }
                    ClosePopup();
                });
            }
        }

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // A parameter that is not a ModelBase leaves dataObject null. DataName and
            // ConflictTitle then keep their earlier values, and both push commands only close the
            // popup.
            dataObject = navEventArgs?.Parameter as ModelBase;
            if (dataObject != null)
            {
                if (dataObject is PlannedRide)
                {
                    DataName = (dataObject as PlannedRide).Name;
                    // The format string receives the kind label first and the item's name second.
                    ConflictTitle = String.Format(StringResources.VehicleDisplayNameConflictPopupAlreadyExists, StringResources.VehicleDisplayNameConflictPopupRoute, (dataObject as PlannedRide).Name);
                }
                else if (dataObject is Waypoint)
                {
                    DataName = (dataObject as Waypoint).Name;
                    ConflictTitle = String.Format(StringResources.VehicleDisplayNameConflictPopupAlreadyExists, StringResources.VehicleDisplayNameConflictPopupSavedPlace, (dataObject as Waypoint).Name);
                }
                else if (dataObject is RideRecording)
                {
                    DataName = (dataObject as RideRecording).Name;
                    ConflictTitle = String.Format(StringResources.VehicleDisplayNameConflictPopupAlreadyExists, StringResources.VehicleDisplayNameConflictPopupRide, (dataObject as RideRecording).Name);
                }
            }
            // Task.Delay(0) returns an already completed task, so this method finishes
            // synchronously.
            return Task.Delay(0);
        }

        async Task PushToIviWithNewName<T>(T model) where T : DalleVik.Portable.Ivi.IIviSynchronizable
        {
            // The new name is derived from DataName rather than from the model's own Name. The two
            // match after navigation unless DataName is changed later through its public setter.
            var validName = await vehicleDisplayService.CreateNonDuplicateDisplayName<T>(DataName);
            await vehicleDisplayService.PushItemToVehicle<T>(model, validName);
        }
    }
}
