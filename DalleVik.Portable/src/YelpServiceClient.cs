/*
 * Searches a Yelp v2-style API for businesses inside a latitude/longitude box and merges the
 * results into one list. SearchForDefaultPOITypes builds the shared bounds and limit parameters.
 * ExecuteAllQueries copies those parameters into four requests that differ only in
 * category_filter, runs them together and returns each response's "businesses" array in a fixed
 * order. The caller deserializes each array into Business objects, labels them and appends them in
 * the order service stations, food, medical, hotels. PerformRequest is the one HTTP path: it
 * builds the query string, sends a GET with a bearer header, and either parses the JSON body or
 * throws with the error text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.IO;
using DalleVik.Portable.Models;
using Splat;
using XLabs;

namespace DalleVik.Portable
{
	/// <summary>
	/// Yelp API wrapper.
	/// </summary>
	public class YelpServiceClient : Splat.IEnableLogger
	{
		/// <summary>
		/// Read from AppConfig on every access; the search and business paths are appended directly
		/// after it.
		/// </summary>
		public static string YelpApiBase => AppConfig.YelpApiBaseUrl;
		private const string YelpSearchPath = "/v2/search/";
		private const string YelpBusinessPath = "/v2/business/";

		/// <summary>
		/// Sent as the limit parameter on each of the four category searches.
		/// </summary>
		private const int SearchLimit = 20;

		public YelpServiceClient() {}

		/// <summary>
		/// Perform a search based on a bounding box
		/// </summary>
		/// <returns>The businesses found, each tagged with its category filter.</returns>
		/// <param name="southWest">South west.</param>
		/// <param name="northEast">North east.</param>
		public async Task<List<Business>> SearchForDefaultPOITypes(GeoCoordinate southWest, GeoCoordinate northEast)
		{
			// Every category query in ExecuteAllQueries starts from this one URL and this
			// parameter set.
			var baseUrl = YelpApiBase + YelpSearchPath;
			var queryParams = new Dictionary<string, string>();

			// South west corner first, then north east corner
			queryParams.Add("bounds", string.Format(CultureInfo.InvariantCulture, "{0},{1}|{2},{3}", southWest.Latitude, southWest.Longitude,
				northEast.Latitude, northEast.Longitude));

			// Get as many as the API will give us
			queryParams.Add("limit", SearchLimit.ToString());

			// Item1 to Item4 hold the service station, food, medical and hotel arrays, in that
			// order.
			var data = await this.ExecuteAllQueries(baseUrl, queryParams);
			var servstations = data.Item1.ToObject<List<Business>>();

			// Each deserialized business gets its CategoryFilter label here, so callers can tell
			// the categories apart after the lists are merged.
			var serviceStations = new List<Business>(servstations.AsEnumerable().ForEach(
				(b) => b.CategoryFilter = "servicestations"));

			var food = data.Item2.ToObject<List<Business>> ();
			var foodAndBev = new List<Business>(food.AsEnumerable().ForEach(
				(b) => b.CategoryFilter = "food"));

			var medial = data.Item3.ToObject<List<Business>> ();
			// The label here is "urgent_care", while the request itself asked for
			// "emergencyrooms,urgent_care".
			var medical = new List<Business>(medial.AsEnumerable().ForEach(
				(b) => b.CategoryFilter = "urgent_care"));

			var hot = data.Item4.ToObject<List<Business>> ();
			// The label here is "hotel", while the request filter was "hotels".
			var hotels = new List<Business>(hot.AsEnumerable().ForEach(
				(b) => b.CategoryFilter = "hotel"));

			// The service station list grows into the combined result, so the merge order fixes
			// the order callers see.
			serviceStations.AddRange(foodAndBev);
			serviceStations.AddRange(medical);
			serviceStations.AddRange(hotels);

			return serviceStations;
		}

		/// <summary>
		/// Appends the id to the business path and sends no query parameters. It blocks on Result
		/// until the request finishes, so failures reach the caller wrapped in an
		/// AggregateException.
		/// </summary>
		public JObject GetBusiness(string businessId)
		{
			var baseUrl = YelpApiBase + YelpBusinessPath + businessId;

			return this.PerformRequest(baseUrl).Result;
		}
			
		private async Task<Tuple<JArray, JArray, JArray, JArray>> ExecuteAllQueries(String baseURL, Dictionary<String, String> queryParams)
		{
			// Each query gets its own copy of the dictionary. Adding category_filter to the shared
			// one would throw a duplicate-key ArgumentException on the second Add.
			var firstQuery = new Dictionary<String, String>(queryParams);
			firstQuery.Add("category_filter", "servicestations");

			// The task is kept instead of awaited, so all four requests are in flight at once.
			var searchResponseFirst = this.PerformRequest(baseURL, firstQuery);

			var secondQuery = new Dictionary<String, String>(queryParams);
			secondQuery.Add("category_filter", "food");

			var searchResponseSecond = this.PerformRequest(baseURL, secondQuery);

			var medicalQuery = new Dictionary<String, String>(queryParams);

			medicalQuery.Add("category_filter", "emergencyrooms,urgent_care");

			var searchResponseMedical = this.PerformRequest(baseURL, medicalQuery);

			var hotelsQuery = new Dictionary<String,String>(queryParams);

			hotelsQuery.Add("category_filter", "hotels");

			var searchResponseHotels = this.PerformRequest(baseURL, hotelsQuery);

			// If any request throws, awaiting WhenAll rethrows and no results are returned.
			await Task.WhenAll(searchResponseFirst, searchResponseSecond, searchResponseMedical, searchResponseHotels);

			// All tasks have completed, so reading Result does not block. The cast expects every
			// success body to contain a "businesses" array.
			var idsCollections = (JArray)searchResponseFirst.Result.GetValue("businesses");
			var idsFoods = (JArray)searchResponseSecond.Result.GetValue("businesses");
			var medicals = (JArray)searchResponseMedical.Result.GetValue("businesses");
			var hotels = (JArray)searchResponseHotels.Result.GetValue("businesses");

			this.Log().Info("Found {0} service stations.", idsCollections.Count);
			this.Log().Info("Found {0} food locations.", idsFoods.Count);
			this.Log().Info("Found {0} medical locations.", medicals.Count);
			this.Log().Info("Found {0} hotel locations.", hotels.Count);

			return new Tuple<JArray, JArray, JArray, JArray> (idsCollections, idsFoods, medicals, hotels);
		}

		/// <summary>
		/// Perform a call to the Yelp API
		/// </summary>
		/// <returns>The request.</returns>
		/// <param name="baseURL">Base URL.</param>
		/// <param name="queryParams">Query parameters.</param>
		private async Task<JObject> PerformRequest(string baseURL, Dictionary<string, string> queryParams = null)
		{
			// Build query string
			var query = new QueryStringCollection();
			// With null parameters, for example from GetBusiness, the query string stays empty.
			if (queryParams != null) {
				foreach (var kvp in queryParams) {
					query.Add (kvp.Key, kvp.Value);
				}
			}

			// Create URL
			var uriBuilder = new UriBuilder (baseURL);
			// Setting Query replaces any query already present in baseURL.
			uriBuilder.Query = query.ToString ();

            JObject serdeserialized_object;

			// Produces a value such as "Bearer abc", which Parse splits into the scheme and the
			// token.
			var authorization = string.Format("Bearer {0}", "YOUR_YELP_API_TOKEN");

			var newUri = uriBuilder.ToString();

			var client = new HttpClient ();

			client.DefaultRequestHeaders.Authorization = System.Net.Http.Headers.AuthenticationHeaderValue.Parse(authorization);

			// ConfigureAwait(false) keeps continuations off the caller's context. GetBusiness
			// blocks on Result, so resuming on a blocked UI context could otherwise hang.
			using (var response = await client.GetAsync(newUri).ConfigureAwait(false))
			using (var body = new StreamReader(await response.Content.ReadAsStreamAsync().ConfigureAwait(false)))
			{
				// The whole body is read before the status check, so both the success path and the
				// error path can parse it.
				var bodyText = await body.ReadToEndAsync().ConfigureAwait(false);

				// Yelp API may return an error, so we should check the HTTP response
				if (!response.IsSuccessStatusCode)
				{ // Deserialize error information
					// Expects a non-success body shaped like {"error":{"text":...,"id":...}}.
					var ex = JsonConvert.DeserializeObject<YelpError>(bodyText);

					throw new Exception(ex.Error.Text);
				}

				// Successful HTTP call - no exception
                serdeserialized_object = JsonConvert.DeserializeObject<JObject>(bodyText);
			}

			return serdeserialized_object;
		}

		/// <summary>
		/// Inner error object of a failed response; only Text is used, as the message of the thrown
		/// exception.
		/// </summary>
		public class Error
		{
			[JsonProperty("text")]
			public string Text { get; set; }

			[JsonProperty("id")]
			public string Id { get; set; }
		}

		public class YelpError
		{
			[JsonProperty("error")]
			public Error Error { get; set; }
		}

		/// <summary>
		/// One search result. Every property except CategoryFilter comes from the response JSON.
		/// </summary>
		public class Business
		{
			[JsonProperty("id")]
			public string Id { get; set; }

			[JsonProperty("name")]
			public string Name { get; set; }

			[JsonProperty("image_url")]
			public string ImageUrl { get; set; }

			[JsonProperty("url")]
			public string Url { get; set; }

			[JsonProperty("mobile_url")]
			public string MobileUrl { get; set; }

			[JsonProperty("phone")]
			public string Phone { get; set; }

			[JsonProperty("display_phone")]
			public string DisplayPhone { get; set; }

			[JsonProperty("review_count")]
			public int ReviewCount { get; set; }

			/// <summary>
			/// Each inner array is one category entry from the response.
			/// </summary>
			[JsonProperty("categories")]
			public string[][] Categories { get; set; }

			[JsonProperty("distance")]
			public double Distance { get; set; }

			[JsonProperty("rating")]
			public double Rating { get; set; }

			[JsonProperty("rating_img_url")]
			public string RatingImgUrl { get; set; }

			[JsonProperty("rating_img_url_small")]
			public string RatingImgUrlSmall { get; set; }

			[JsonProperty("rating_img_url_large")]
			public string RatingImgUrlLarge { get; set; }

			[JsonProperty("snippet_text")]
			public string SnippetText { get; set; }

			[JsonProperty("snippet_image_url")]
			public string SnippetImageUrl { get; set; }

			[JsonProperty("location")]
			public Location Location { get; set; }

			[JsonProperty("is_claimed")]
			public bool IsClaimed { get; set; }

			[JsonProperty("is_closed")]
			public bool IsClosed { get; set;}

			/// <summary>
			/// Set with categoryfilter input value inc case we want to pass it to deserialized list
			/// </summary>
			/// <value>The category filter.</value>
			[JsonProperty("category_filter")]
			public string CategoryFilter {get; set;}

		}

		/// <summary>
		/// Address block of a business, including its map coordinate.
		/// </summary>
		public class Location
		{
			[JsonProperty("coordinate")]
			public Coordinate Coordinate { get; set; }

			[JsonProperty("address")]
			public string[] Address { get; set; }

			[JsonProperty("display_address")]
			public string[] DisplayAddress { get; set; }

			[JsonProperty("city")]
			public string City { get; set; }

			[JsonProperty("state_code")]
			public string StateCode { get; set; }

			[JsonProperty("postal_code")]
			public string PostalCode { get; set; }

			[JsonProperty("country_code")]
			public string CountryCode { get; set; }

			[JsonProperty("cross_streets")]
			public string CrossStreets { get; set; }

			[JsonProperty("neighborhoods")]
			public string[] Neighborhoods { get; set; }

			[JsonProperty("geo_accuracy")]
			public double GeoAccuracy { get; set; }
		}

		/// <summary>
		/// Point position of a business, read from the location's coordinate object.
		/// </summary>
		public class Coordinate
		{
			[JsonProperty("latitude")]
			public double Latitude { get; set; }

			[JsonProperty("longitude")]
			public double Longitude { get; set; }
		}
	}
}
