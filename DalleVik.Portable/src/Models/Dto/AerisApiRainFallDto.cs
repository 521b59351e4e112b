/*
 * Maps a nested JSON weather payload: a "response" array whose entries hold "periods", each
 * wrapping one "ob" observation. Temperature and precipitation are nullable, so absent values
 * deserialize as null instead of zero.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.Dto
{
	public class AerisApiRainFallDto
	{
		[JsonProperty("response")]
		public List<RainFallResponse> Response { get; set; }

		[JsonObject("response")]
		public class RainFallResponse
		{
			[JsonProperty("periods")]
			public List<Period> Periods { get; set; }
		}

		[JsonObject("period")]
		public class Period
		{
			[JsonProperty("ob")]
			public Observation Observation { get; set; }
		}

		public class Observation
		{
			/// <summary>
			/// The JSON key is "tempF", so the value is Fahrenheit.
			/// </summary>
			[JsonProperty("tempF")]
			public int? Temperature { get; set; }

			[JsonProperty("weather")]
			public string Weather { get; set; }

			/// <summary>
			/// Sunrise and sunset stay raw ISO strings; callers parse them.
			/// </summary>
			[JsonProperty("sunriseISO")]
			public string Sunrise { get; set; }

			[JsonProperty("sunsetISO")]
			public string Sunset { get; set; }

			[JsonProperty("precipMM")]
			public double? PrecipMM { get; set; }
		}
	}
}
