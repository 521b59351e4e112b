/*
 * Holds the arguments for a vehicle page: a vehicle, an optional vehicle Guid and a Vin string.
 */
using System;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    public class AddVehiclePageModelArguments
    {
        public Vehicle Vehicle { get; set; }

        public Guid? VehicleGuid { get; set; }

        public string Vin { get; set; }
    }
}
