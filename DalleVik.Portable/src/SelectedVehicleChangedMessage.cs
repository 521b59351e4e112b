/*
 * Carries the newly selected garage member as an IGarageable. The parameterless constructor is
 * marked obsolete and leaves NewVehicle null unless a caller sets it.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable
{
    public class SelectedVehicleChangedMessage
    {
        // ReSharper disable once RedundantNameQualifier
        [System.Obsolete("Going forward, only the Garage Service should publish this message. This is deprecated.")]
        public SelectedVehicleChangedMessage()
        {
        }

        public SelectedVehicleChangedMessage(IGarageable newGarageMember)
        {
            NewVehicle = newGarageMember;
        }

        public IGarageable NewVehicle { get; set; }
    }
}
