/*
 * JSON body holding one flag to enable or disable a remote operation.
 */
namespace DalleVik.Portable.Models
{
	public class RemoteOperationPropertiesDto
	{
		[Newtonsoft.Json.JsonProperty("enable")]
		public bool Enable { get; set; }
	}
}
