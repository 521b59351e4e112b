/*
 * Wraps the roles API's vehicle-policy endpoints: one policy by VIN, lists of policies, policies
 * for a set of VINs, and updating a vehicle's settings. Each method validates its arguments and
 * throws on bad input, sends the request through the base class, then returns the deserialized
 * contract on a success status and null otherwise. Only exceptions raised while reading or
 * deserializing the response are caught and logged as warnings. Exceptions from sending the
 * request itself reach the caller.
 */
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using Splat;
using RoleService.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Roles
{
	public class RolesServiceClient : ServiceClientBase, IRolesServiceClient, IEnableLogger
    {
        private const string BaseRoute = "api/v1";
		private const string VehiclePoliciesRoute = "api/v1/vehicle-policies";
		private const string VehiclePolicySettingsRoute = "api/v1/vehicle-policies/vehicle-policy-settings";

		/// <summary>
		/// Gets the base url for the roles endpoint as defined in <see cref="AppConfig.RolesApiBaseUrl"/>
		/// </summary>
		protected override Uri BaseUri => new Uri(AppConfig.RolesApiBaseUrl);
		
        public RolesServiceClient(HttpClient httpClient, IAuthStateService authService)
			: base(httpClient, authService)
		{
		}

		/// <summary>
		/// The VIN is appended as a path segment, so VIN X is requested at
		/// "api/v1/vehicle-policies/X" relative to the roles base URL.
		/// </summary>
		public async System.Threading.Tasks.Task<VehiclePolicyContract> GetVehiclePolicy(string vin)
		{
			if(String.IsNullOrEmpty(vin))
			{
				throw new ArgumentException("Vin cannot be null or empty");
			}

			using (var response = await MakeGetRequest(VehiclePoliciesRoute + "/" + vin))
			{
				try
				{
					// A non-success status, such as 404, returns null without logging anything.
					if (response.IsSuccessStatusCode)
						return await response.DeserializeResponse<VehiclePolicyContract>();
					else
						return null;
				}
				catch (Exception ex)
				{
					this.Log().Warn($"{nameof(RolesServiceClient)}.{nameof(GetVehiclePolicy)} - exception: {ex.Message}");
					return null;
				}
			}
		}

		public async System.Threading.Tasks.Task<IReadOnlyCollection<VehiclePolicyContract>> GetVehiclePolicies()
		{
			using (var response = await MakeGetRequest(VehiclePoliciesRoute))
			{
				try
				{
					if (response.IsSuccessStatusCode)
						return await response.DeserializeResponse<IReadOnlyCollection<VehiclePolicyContract>>();
					else
						return null;
				}
				catch (Exception ex)
				{
					this.Log().Warn($"{nameof(RolesServiceClient)}.{nameof(GetVehiclePolicies)} - exception: {ex.Message}");
					return null;
				}
			}
		}

		/// <summary>
		/// Returns an empty read-only list without a network call when the sequence is empty.
		/// Otherwise the VINs are posted as the request body to the vehicle-policies route. The
		/// sequence is enumerated once by Any and again when it is serialized.
		/// </summary>
		public async System.Threading.Tasks.Task<IReadOnlyCollection<VehiclePolicyContract>> GetVehiclePolicyForVins(IEnumerable<string> vins)
		{
			if(vins == null)
			{
				throw new ArgumentNullException(nameof(vins));
			}

			if (!vins.Any())
				return new List<VehiclePolicyContract>().AsReadOnly();

			using (var response = await MakePostRequest(VehiclePoliciesRoute, vins))
			{
				try
				{
					if (response.IsSuccessStatusCode)
						return await response.DeserializeResponse<IReadOnlyCollection<VehiclePolicyContract>>();
					else
						return null;
				}
				catch (Exception ex)
				{
					this.Log().Warn($"{nameof(RolesServiceClient)}.{nameof(GetVehiclePolicyForVins)} - exception: {ex.Message}");
					return null;
				}
			}
		}

		/// <summary>
		/// Sends the same GET to the vehicle-policies route as GetVehiclePolicies and handles the
		/// response in the same way.
		/// </summary>
		public async System.Threading.Tasks.Task<IReadOnlyCollection<VehiclePolicyContract>> GetAllVehiclePoliciesForUser()
		{
			using (var response = await MakeGetRequest(VehiclePoliciesRoute))
			{
				try
				{
					if (response.IsSuccessStatusCode)
						return await response.DeserializeResponse<IReadOnlyCollection<VehiclePolicyContract>>();
					else
						return null;
				}
				catch (Exception ex)
				{
					this.Log().Warn($"{nameof(RolesServiceClient)}.{nameof(GetAllVehiclePoliciesForUser)} - exception: {ex.Message}");
					return null;
				}
			}
		}

		public async Task<VehicleSettingsContract> UpdateVehicleSettings(string vin, VehicleSettingsContract vehicleSettingsContract)
		{
			// A whitespace-only VIN is rejected here with ArgumentNullException, whereas
			// GetVehiclePolicy throws ArgumentException.
			if (string.IsNullOrWhiteSpace(vin))
				throw new ArgumentNullException(nameof(vin));
			if (vehicleSettingsContract == null)
				throw new ArgumentNullException(nameof(vehicleSettingsContract));

			var queryOptions = new QueryStringCollection();
			queryOptions["vin"] = vin;

			// Here the VIN travels as a "vin" query parameter on the settings route rather than as
			// a path segment. The result is the settings contract returned by the server.
			var updatedQueryString = FormatQueryString(VehiclePolicySettingsRoute, queryOptions);

			using (var response = await MakePutRequest(updatedQueryString, vehicleSettingsContract))
			{
				try
				{
					if (response.IsSuccessStatusCode)
						return await response.DeserializeResponse<VehicleSettingsContract>();
					else
						return null;
				}
				catch (Exception ex)
				{
					this.Log().Warn($"{nameof(RolesServiceClient)}.{nameof(UpdateVehicleSettings)} - exception: {ex.Message}");
					return null;
				}
			}
		}
	}
}
