/*
 * Fetches a garage item's model health set from the health specifications endpoint, using its
 * model identifier and gauge product line as query parameters. The returned DTO is converted to a
 * ModelHealthSet, attached to the item's connected data and saved through the matching repository.
 * GetAsync returns null when the item has no identifier. It returns an empty set, attaching and
 * saving nothing, when the response has no content, and it throws on a non-success status.
 */
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Dto.V2;
using DalleVik.Portable.Models.Gauge;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Services.ModelHealthSpecifications
{
    public class ModelHealthSpecificationsServiceClient : ServiceClientBase, IModelHealthSpecificationsServiceClient
    {
        private const string ControllerName = "/model-health-specifications";

        private readonly IRepository<Vehicle> vehicleRepository;
        private readonly IRepository<Equipment> equipmentRepository;

        public ModelHealthSpecificationsServiceClient(
            HttpClient httpClient,
            IAuthStateService authService,
            IRepository<Vehicle> vehicleRepository,
            IRepository<Equipment> equipmentRepository) : base(httpClient, authService)
        {
            this.vehicleRepository = vehicleRepository;
            this.equipmentRepository = equipmentRepository;
        }

        public async Task<ModelHealthSet> GetAsync(IGarageable garageable)
        {
            // With no identifier no request is made, and callers get null rather than an empty
            // set.
            if (string.IsNullOrEmpty(garageable.ModelHealthSetIdentifier))
            {
                return null;
            }

            ModelHealthSet healthSet = new ModelHealthSet();
            // A stored gauge configuration type is used when present; otherwise one is derived
            // from the item, and its ToString value is sent as productLine.
            var gauge = garageable.GaugeConfigurationType.HasValue ? garageable.GaugeConfigurationType : garageable.GetGaugeConfigurationType();
            var networkParameters = new QueryStringCollection
            {
                { "modelId", garageable.ModelHealthSetIdentifier },
                { "productLine", gauge.ToString() },
            };

            using var response = await MakeGetRequest(ControllerName, queryString: networkParameters);
            response.EnsureSuccessStatusCode();
            if (HasContent(response))
            {
                var dto = await response.DeserializeResponse<ModelHealthSetDto>();
                healthSet = dto.ConvertToModelHealthSet();
                // Only a missing date is stamped with the current UTC time; a date from the server
                // is kept.
                healthSet.LastModifiedDate ??= System.DateTime.UtcNow;
                garageable.ConnectedDataProperties.ModelHealthSet = healthSet;

                if (garageable is Vehicle vehicle)
                {
                    // Vehicles are saved without touching their last-modified date; an IGarageable
                    // that is neither Vehicle nor Equipment is updated in memory only.
                    await vehicleRepository.Upsert(vehicle, setLastModifiedDate: false);
                }
                else if (garageable is Equipment equipment)
                {
                    await equipmentRepository.Upsert(equipment);
                }
            }
            return healthSet;
        }
    }
}
