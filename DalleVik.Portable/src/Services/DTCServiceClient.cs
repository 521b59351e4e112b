/*
 * Sends the trouble-code requests to the Trail API through the ServiceClientBase request helpers.
 * Each method sends one request, disposes the response, and calls EnsureSuccessStatusCode, so a
 * non-success status surfaces as an exception for the caller to handle. Bulk operations name the
 * vehicle by vin in the query string. To mark one code read, the code is PATCHed as a DTO body; to
 * dismiss one code, a PUT carries its vin and id in the query. GetDtcsAsync maps the returned DTOs
 * to models.
 */
using System.Collections.Generic;
using System.Net.Http;
using DalleVik.Portable.Models;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Services
{
	public class DTCServiceClient : ServiceClientBase, IDTCServiceClient
	{
		/// <summary>
		/// A new Uri is built from AppConfig.TrailApiBaseUrl on every access.
		/// </summary>
		protected override System.Uri BaseUri => new System.Uri(AppConfig.TrailApiBaseUrl);

		const string BaseRoute = "/v1";
		const string DTCRoute = "/v1/vehicle-diagnostic-trouble-codes";
		const string DismissRoute = "/v1/vehicle-diagnostic-trouble-codes/dismiss";

		public DTCServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
		{
		}

		public async Task DeleteDtcsAsync(string vin)
		{
			using (HttpResponseMessage response = await this.MakeDeleteRequest($"{DTCRoute}?vin={vin}"))
			{
				response.EnsureSuccessStatusCode();
			}
		}

		public async Task<List<VehicleDiagnosticTroubleCodes>> GetDtcsAsync(string vin, bool? viewDismissed = default)
		{
			var vehicleDiagnosticTroubleCodes = new List<VehicleDiagnosticTroubleCodes>();
			var queryParams = new QueryStringCollection
			{
				["vin"] = vin,
				["viewRead"] = "true"
			};

			// viewDismissed is sent only when the caller gives a value; bool.ToString yields
			// "True" or "False".
			if (viewDismissed != null)
			{
				queryParams["viewDismissed"] = viewDismissed.ToString();
			}

			using (HttpResponseMessage response = await this.MakeGetRequest(DTCRoute, queryString: queryParams))
			{
				response.EnsureSuccessStatusCode();

				// An empty body or a null deserialized list both end with an empty result instead
				// of an exception.
				if (HasContent(response))
				{

					List<VehicleDiagnosticTroubleCodesDTO> dtoList = await response.DeserializeResponse<List<VehicleDiagnosticTroubleCodesDTO>>();
					if (dtoList != null)
					{
						foreach (VehicleDiagnosticTroubleCodesDTO dto in dtoList)
						{
							vehicleDiagnosticTroubleCodes.Add(dto.ToModel());
						}
					}
				}

				return vehicleDiagnosticTroubleCodes;
			}
		}

		public async Task MarkDtcsAsReadAsync(string vin)
		{
			using (HttpResponseMessage response = await this.MakePutRequest($"{DTCRoute}?vin={vin}"))
			{
				response.EnsureSuccessStatusCode();
			}

		}

		public async Task MarkSingleDtcAsReadAsync(VehicleDiagnosticTroubleCodes vehicleDiagnosticTroubleCodes)
		{
			VehicleDiagnosticTroubleCodesDTO dto = vehicleDiagnosticTroubleCodes.ToDTO();
			// The route carries no vin; the DTO body is what identifies the code.
			using (HttpResponseMessage response = await this.MakePatchRequest($"{DTCRoute}", dto))
			{
				response.EnsureSuccessStatusCode();
			}
		}

		public async Task DismissDtcsAsync(string vin)
		{
			using (HttpResponseMessage response = await this.MakePutRequest($"{DismissRoute}?vin={vin}"))
			{
				response.EnsureSuccessStatusCode();
			}
		}

		public async Task DismissSingleDtcAsync(VehicleDiagnosticTroubleCodes vehicleDiagnosticTroubleCodes)
		{
			string vin = vehicleDiagnosticTroubleCodes.Vin;
			string id = vehicleDiagnosticTroubleCodes.Id.ToString();
			// For a code with vin V and Id 7 this sends PUT
			// /v1/vehicle-diagnostic-trouble-codes/dismiss?vin=V&id=7.
			using (HttpResponseMessage response = await this.MakePutRequest($"{DismissRoute}?vin={vin}&id={id}"))
			{
				response.EnsureSuccessStatusCode();
			}
		}
	}
}
