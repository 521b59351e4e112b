/*
 * Calls the "geofeatures/ride-condition" HTTP endpoint through the ServiceClientBase request
 * helpers. Reads fetch one report by id, reports inside one bounding box by GET, or reports for
 * several boxes by POST to its "multiple" path; submissions use POST and abuse reports use PUT on
 * the base path. Each call throws through EnsureSuccessStatusCode on a non-success status and
 * disposes the response when done. List reads return an empty list when the body has no content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Common;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
	public class RidingConditionsServiceClient : ServiceClientBase, IRidingConditionsServiceClient
	{
		private string controllerName = "geofeatures/ride-condition";
		public RidingConditionsServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
		{
		}

		public async Task<RidingConditionReportCollectionDto> GetCondition(Guid conditionReportId, CancellationTokenSource tokenSource = null)
		{
			// The report id is placed in the path as its default Guid text form.
			using (var httpResponse = await MakeGetRequest($"{controllerName}/{conditionReportId.ToString()}", tokenSource, null, true))
			{
				httpResponse.EnsureSuccessStatusCode();
				return await httpResponse.DeserializeResponse<RidingConditionReportCollectionDto>();
			}
		}

		public async Task<IEnumerable<RidingConditionReportCollectionDto>> GetConditions(Bounds box, DateTime modifiedAfter, CancellationTokenSource tokenSource = null)
		{
			var dtoList = new List<RidingConditionReportCollectionDto>();
			// Invariant culture keeps decimal points as periods whatever the device locale, and
			// modifiedAfter is sent in UTC as an ISO 8601 round-trip string. Left, Bottom, Right
			// and Top map to west, south, east and north.
			var query = new QueryStringCollection {
				{ "boxWest", box.Left.ToString(CultureInfo.InvariantCulture) },
				{ "boxSouth", box.Bottom.ToString(CultureInfo.InvariantCulture) },
				{ "boxEast", box.Right.ToString(CultureInfo.InvariantCulture) },
				{ "boxNorth", box.Top.ToString(CultureInfo.InvariantCulture) },
				{ "modifiedAfter", modifiedAfter.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture) },
				{ "rideType", "SNO" } // this interface is for riding conditions only.
			};

			using (HttpResponseMessage httpResponse = await MakeGetRequest(controllerName, tokenSource, query, true))
			{
				httpResponse.EnsureSuccessStatusCode();
				// With no content the empty list created above is returned, not null.
				if (HasContent(httpResponse))
					dtoList = await httpResponse.DeserializeResponse<List<RidingConditionReportCollectionDto>>();
				return dtoList;
			}
		}

		public async Task<IEnumerable<RidingConditionReportCollectionDto>> GetConditions(IEnumerable<Tuple<Bounds, DateTime>> boxes, CancellationTokenSource tokenSource = null)
		{
			var dtoList = new List<RidingConditionReportCollectionDto>();
			var bounds = new BoundsListDto();
			bounds.RideType = "SNO"; // this interface is for riding conditions only.
			foreach (var box in boxes)
			{
				// Each box carries its own modified-after time, so tiles queried at different
				// times are filtered separately.
				bounds.Bounds.Add(new BoundsDto(box.Item1) {
					ModifiedAfter = box.Item2
				});
			}
			string requestUri = controllerName + "/multiple";
			using (HttpResponseMessage response = await MakePostRequest(requestUri, bounds, tokenSource, true))
			{
				response.EnsureSuccessStatusCode();

				if (HasContent(response))
					dtoList = await response.DeserializeResponse<List<RidingConditionReportCollectionDto>>();
				return dtoList;
			}
		}

		public async Task<bool> ReportCondition(RidingConditionReportCollectionDto report, CancellationTokenSource tokenSource = null)
		{
			using (var response = await MakePostRequest(controllerName, report, tokenSource))
			{
				response.EnsureSuccessStatusCode();
				// Returns true only for 201 Created; any other success code, such as 200, yields
				// false.
				return response.StatusCode == HttpStatusCode.Created;
			}
		}

		public async Task<bool> ReportAbuse(RidingConditionReportCollectionDto report, CancellationTokenSource tokenSource = null)
		{
			// Uses PUT on the same path that submission POSTs to; the result follows the same
			// Created rule as ReportCondition.
			using (var response = await MakePutRequest(controllerName, report, tokenSource))
			{
				response.EnsureSuccessStatusCode();
				return response.StatusCode == HttpStatusCode.Created;
			}
		}
	}
}
