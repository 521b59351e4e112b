/*
 * Builds vehicle records and fetches vehicle resources through the VIN service client, using the
 * garage's stored vehicles as a local cache. GetResources tries the matching garage vehicle's
 * stored resources first and falls back to the client. When it falls back, it writes the fetched
 * list onto that garage vehicle and upserts it, so later calls can be answered locally.
 * CreateVehicleFromVin and PopulateVehicleFromVinResponseDto turn a VIN lookup response into a
 * Vehicle, filling model data, colour, category and vehicle type.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Dto.V1;
    using DalleVik.Portable.Storage;
    using Splat;

    public class VinService : IVinService, IEnableLogger
    {
        private readonly IVinServiceClient vinServiceClient;
        private readonly IGarageService garageService;
        /// <summary>
        /// Colour keywords that ParseColorFromDescription searches for in a vehicle description;
        /// their order decides which one wins when a description holds several.
        /// </summary>
        private readonly string[] colorArray =
            new[] { "Red", "Blue", "Black", "Blk", "Gray", "Grey", "Green", "White", "Gold", "Orange", "Camo", "Titanium", "Suede", "Silver", "Pink", "Lime", "Cherry", "Sunburst", "Sapphire", "Burgundy", "Navy" };

        public VinService(
            IVinServiceClient vinServiceClient,
            IGarageService garageService)
        {
            this.vinServiceClient = vinServiceClient;
            this.garageService = garageService;
        }
        /// <summary>
        /// Returns local resources unless forceRefresh is set or none are stored; the remote path
        /// always replaces whatever was read locally.
        /// </summary>
        public async Task<IEnumerable<VehicleResource>> GetResources(string vehicleVin, bool forceRefresh)
        {
            var returnListVehicleResources = new List<VehicleResource>();

            // Local lookup is skipped entirely on a forced refresh, so stale stored resources can
            // never be returned in that case.
            if (!forceRefresh)
            {
                var localVehicleResources = this.GetLocalVehicleResources(vehicleVin);
                if (!Is.NullOrEmpty(localVehicleResources))
                {
                    returnListVehicleResources = localVehicleResources.ToList();
                }
            }

            // An empty local list counts as a cache miss, so a vehicle whose stored resources are
            // empty goes to the client on every call.
            if (forceRefresh || Is.NullOrEmpty(returnListVehicleResources))
            {
                var remoteVehicleResources = await this.GetRemoteVehicleResources(vehicleVin);
                returnListVehicleResources = remoteVehicleResources.ToList();
                // Saving only takes effect when a garage vehicle with this VIN exists; otherwise
                // the fetched list is returned but not kept.
                await this.SaveVehicleResources(remoteVehicleResources, vehicleVin);
            }

            return returnListVehicleResources;
        }

        /// <summary>
        /// Always returns a Vehicle with Vin set; the other fields are filled only if the lookup
        /// and population finish without throwing.
        /// </summary>
        public async Task<Vehicle> CreateVehicleFromVin(string vin)
        {
            var vehicle = new Vehicle
            {
                Vin = vin
            };

            try
            {
                // The lookup is cancelled after 5000 ms, and that cancellation lands in the catch
                // below like any other failure.
                var vinResponse = await this.vinServiceClient.Get(vin, new CancellationTokenSource(5000));
                this.PopulateVehicleFromVinResponseDto(vehicle, vinResponse);
            }
            catch
            {
                // Timed out/unable to get a response;
                // return a Vehicle object that has blank make, model, and model year so user must set
                // those values manually.
            }

            return vehicle;
        }

        public async Task<VinResponseDto?> GetVinInfo(string vin, CancellationTokenSource cts)
            => await vinServiceClient.Get(vin, cts);

        public async Task<Vehicle?> GetVehicleAdditionalInfo(string vehicleUuid, CancellationTokenSource cts)
            => await vinServiceClient.GetVehicleAdditionalInfo(vehicleUuid, cts);

        /// <summary>
        /// Copies response fields onto the vehicle and derives Category and VehicleType from the
        /// class code; a null vehicle or response leaves everything untouched.
        /// </summary>
        public void PopulateVehicleFromVinResponseDto(Vehicle vehicle, VinResponseDto? vinResponse)
        {
            if (vehicle is null || vinResponse is null)
            {
                return;
            }

            vehicle.IsPolarisVehicle = true;
            vehicle.ModelId = vinResponse.Model;
            vehicle.Model = vinResponse.ModelClass;
            // int.Parse throws on a non-numeric year; fields assigned above it, such as ModelId
            // and Model, stay set on the vehicle when that happens.
            vehicle.ModelYear = int.Parse(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", int.Parse(vinResponse.ModelYear)));
            vehicle.ModelGroup = vinResponse.ModelGroup;
            // An unrecognised or missing class code becomes null, which the switch below maps to a
            // null Category and VehicleType.
            vehicle.ClassCode = Enum.TryParse<VehicleClassCode>(vinResponse.VehicleClassCode, out var classCode) ? classCode : (VehicleClassCode?)null;
            vehicle.SeriesCode = vinResponse.SeriesCode;
            vehicle.DisplayType = vinResponse.DisplayType;
            vehicle.StockImages = vinResponse.StockImages;
            vehicle.Color = this.ParseColorFromDescription(vinResponse.VehicleDescription);
            vehicle.Make = vinResponse.ManufacturerName;

            // Several class codes share a result: IND and VIC both give Motorcycle, and COM, RGR,
            // ORV and GRL all give Side by Side with type ORV, while RZR gives Side by Side with
            // type RZR.
            switch (vehicle.ClassCode)
            {
                case VehicleClassCode.IND:
                case VehicleClassCode.VIC:
                    vehicle.Category = "Motorcycle";
                    vehicle.VehicleType = VehicleType.Motorcycle;
                    break;
                case VehicleClassCode.SLG:
                    vehicle.Category = "Auto Cycle";
                    vehicle.VehicleType = VehicleType.SS;
                    break;
                case VehicleClassCode.SNO:
                    vehicle.Category = "Snowmobile";
                    vehicle.VehicleType = VehicleType.Snow;
                    break;
                case VehicleClassCode.RZR:
                    vehicle.Category = "Side by Side";
                    vehicle.VehicleType = VehicleType.RZR;
                    break;
                case VehicleClassCode.COM:
                case VehicleClassCode.RGR:
                case VehicleClassCode.ORV:
                case VehicleClassCode.GRL:
                    vehicle.Category = "Side by Side";
                    vehicle.VehicleType = VehicleType.ORV;
                    break;
                case VehicleClassCode.ATV:
                case VehicleClassCode.ACE:
                    vehicle.Category = "ATV";
                    vehicle.VehicleType = VehicleType.ATV;
                    break;
                case VehicleClassCode.LEV:
                    vehicle.Category = "GEM";
                    vehicle.VehicleType = VehicleType.GEM;
                    break;
                case VehicleClassCode.TSL:
                    vehicle.Category = "Timbersled";
                    vehicle.VehicleType = VehicleType.Other;
                    break;
                default:
                    vehicle.Category = null;
                    vehicle.VehicleType = null;
                    break;
            }
        }

        /// <summary>
        /// Returns an empty list, never null, when no garage vehicle matches the VIN or its
        /// resources are null or empty.
        /// </summary>
        private IEnumerable<VehicleResource> GetLocalVehicleResources(string vehicleVin)
        {
            var vehicleResources = new List<VehicleResource>();

            // Matches on exact string equality of Vin and takes the first match if several garage
            // members share it.
            var currentVehicle = this.garageService.GarageMembers.OfType<Vehicle>()?.FirstOrDefault(v => v.Vin == vehicleVin);

            if (currentVehicle != null && !Is.NullOrEmpty(currentVehicle.VehicleResources))
            {
                vehicleResources = currentVehicle.VehicleResources.ToList();
            }

            return vehicleResources;
        }

        private async Task<IEnumerable<VehicleResource>> GetRemoteVehicleResources(string vehicleVin)
        {
            var vehicleCts = new CancellationTokenSource();
            return await vinServiceClient.GetVehicleResources(vehicleVin, vehicleCts);
        }
        /// <summary>
        /// Replaces the vehicle's resource collection with a new ObservableCollection built from
        /// the list, then persists the whole vehicle through the garage service.
        /// </summary>
        private async Task SaveVehicleResources(IEnumerable<VehicleResource> vehicleResources, string vin)
        {
            var currentVehicle = this.garageService.GarageMembers.OfType<Vehicle>()?.FirstOrDefault(v => v.Vin == vin);
            if (currentVehicle is null)
            {
                return;
            }

            currentVehicle.VehicleResources = new System.Collections.ObjectModel.ObservableCollection<VehicleResource>(vehicleResources);
            await this.garageService.UpsertVehicle(currentVehicle);
        }
        private string? ParseColorFromDescription(string? description)
        {
            if (string.IsNullOrWhiteSpace(description))
            {
                return null;
            }

            // Returns the first entry of colorArray found anywhere in the lower-cased description,
            // so "Titanium Blue" yields "Blue" because Blue precedes Titanium in the array.
            return this.colorArray.FirstOrDefault(c => description.ToLower().Contains(c.ToLower()));
        }
    }
}
