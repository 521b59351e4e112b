/*
 * Wraps the connected-vehicle rides API under api/v1/rides, sending requests through the base
 * class's POST and DELETE helpers against the connected-vehicle base URL from AppConfig. Get posts
 * a batch of VIN and optional date pairs and converts the returned DTOs into
 * ConnectedRideRecording models. CompleteRide, DiscardRide and DeleteCurrentRide each address one
 * VIN's ride by path segment. Every call disposes its response, and any failure status a method
 * does not handle itself becomes an HttpRequestException through EnsureSuccessStatusCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.Telemetry;
using DalleVik.Portable.Extensions;
using Splat;

namespace DalleVik.Portable.Services.ConnectedVehicle
{
public class ConnectedVehicleCurrentRidesServiceClient :
ServiceClientBase,
IConnectedVehicleCurrentRidesServiceClient
{
const string BaseRoute = "api/v1/rides";
const string CurrentEndpointName = "current";
const string CompleteEndpointName = "complete";
const string DiscardEndpointName = "discard";

/// <summary>
/// A new Uri is built on every access, so a malformed configured URL throws UriFormatException each
/// time a request is prepared.
/// </summary>
protected override Uri BaseUri => new Uri(AppConfig.ConnectedVehicleApiBaseUrl);

public ConnectedVehicleCurrentRidesServiceClient(HttpClient httpClient, IAuthStateService authService)
	: base(httpClient, authService)
{
}

public async Task<IEnumerable<ConnectedRideRecording>> Get(
	IEnumerable<Tuple<string, DateTime?>> vinsWithDates)
{
	// Projects each tuple into an anonymous object whose properties keep the names Item1 and
	// Item2, so the request body carries those names; a null date stays null.
	var vinsWithDatesThreads = vinsWithDates
		.Select(v => new
		{
			v.Item1,
			v.Item2
		});

	using (var response =
		await MakePostRequest(
			controllerQuery: $"{BaseRoute}/{CurrentEndpointName}",
			dto: vinsWithDatesThreads))
	{
		// A non-success status throws here, before any content is read.
		response.EnsureSuccessStatusCode();

		// With no content the method returns null rather than an empty list, while content that
		// deserializes to null yields an empty list, so callers have to handle both results.
		if (HasContent(response))
		{
			var results = new List<ConnectedRideRecording>();
			var responseResults =
				await response.DeserializeResponse<IEnumerable<ConnectedRideRecordingDto>>();

			if (responseResults != null)
			{
				foreach (var connectedRideRecordingDto in responseResults)
				{
					var connectedRideRecording =
						connectedRideRecordingDto.ConvertToConnectedRideRecording();
					results.Add(connectedRideRecording);
				}
			}

			return results;
		}

		return null;
	}
}

/// <summary>
/// Returns true when the server answers 400 Bad Request and false on any success status; any other
/// failure status throws.
/// </summary>
public async Task<bool> CompleteRide(string vin)
{
	using (var response =
		await MakePostRequest(
			controllerQuery: $"{BaseRoute}/{vin}/{CompleteEndpointName}"))
	{
		// Check for rides that can't be completed owing to length and location. These will be
		// deleted, and thus lost.
		if (response.StatusCode == HttpStatusCode.BadRequest)
			return true;

		response.EnsureSuccessStatusCode();
		return false;
	}
}

public async Task DiscardRide(
	string vin,
	System.Threading.CancellationTokenSource tokenSource = null)
{
	using (var response =
		await MakeDeleteRequest(
			controllerQuery: $"{BaseRoute}/{vin}/{DiscardEndpointName}",
			tokenSource: tokenSource))
	{
		// We are silently succeeding if the ride was there and the endpoint decided they don't have
		// that anymore.
		if (response.StatusCode == HttpStatusCode.Gone ||
			response.StatusCode == HttpStatusCode.NotFound ||
			response.StatusCode == HttpStatusCode.NoContent)
		{
			return;
		}

		// Any other non-success status, such as 500, throws, and success codes other than 204 fall
		// through so the method completes normally.
		response.EnsureSuccessStatusCode();
	}
}

/// <summary>
/// Same status handling as DiscardRide, but the DELETE targets the ride's current segment instead
/// of discard.
/// </summary>
public async Task DeleteCurrentRide(
	string vin,
	System.Threading.CancellationTokenSource tokenSource = null)
{
	using (var response =
		await MakeDeleteRequest(
			controllerQuery: $"{BaseRoute}/{vin}/{CurrentEndpointName}",
			tokenSource: tokenSource))
	{
		// We are silently succeeding if the ride was there and the endpoint decided they don't have
		// that anymore.
		if (response.StatusCode == HttpStatusCode.Gone ||
			response.StatusCode == HttpStatusCode.NotFound ||
			response.StatusCode == HttpStatusCode.NoContent)
		{
			return;
		}

		response.EnsureSuccessStatusCode();
	}
}
}
}
