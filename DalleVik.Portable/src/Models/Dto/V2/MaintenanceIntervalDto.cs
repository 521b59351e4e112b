/*
 * Maps a maintenance interval JSON object to the MaintenanceInterval model, keeping every optional
 * field nullable so absent JSON values stay null.
 */
using Newtonsoft.Json;

#pragma warning disable CS0618 // Type or member is obsolete
namespace DalleVik.Portable.Models.Dto.V2
{
	[JsonObject]
	public class MaintenanceIntervalDto
	{
		[JsonProperty("title")]
		public string Title { get; set; }

		[JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("hours")]
		public int? Hours { get; set; }

		[JsonProperty("calendar")]
		public string Calendar { get; set; }

		[JsonProperty("miles")]
		public int? Miles { get; set; }

		[JsonProperty("requiresRensarenDealer")]
		public bool? RequiresRensarenDealer { get; set; }

		[JsonProperty("isSevereUseItem")]
		public bool? IsSevereUseItem { get; set; }

		[JsonProperty("isEmissionItem")]
		public bool? IsEmissionItem { get; set; }

		[JsonProperty("isOneTime")]
		public bool? IsOneTime { get; set; }

		/// <summary>
		/// Copies each field one-to-one; nullable numbers and flags pass through unchanged, with no
		/// defaults applied.
		/// </summary>
		public MaintenanceInterval ToModel()
		{
			return new MaintenanceInterval
			{
				Title = this?.Title,
				Description = this?.Description,
				Hours = this?.Hours,
				Calendar = this?.Calendar,
				Miles = this?.Miles,
				RequiresRensarenDealer = this?.RequiresRensarenDealer,
				IsSevereUseItem = this?.IsSevereUseItem,
				IsEmissionItem = this?.IsEmissionItem,
				IsOneTime = this?.IsOneTime
			};
		}

		/// <summary>
		/// Returns the JSON form of the object, using the key names from the JsonProperty
		/// attributes.
		/// </summary>
		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}
}
