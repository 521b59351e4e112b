/*
 * Request pairing a VIN with that vehicle's diagnostic trouble codes.
 */
namespace DalleVik.Portable.Models
{
	public class DTCRequest
	{
		public string VIN { get; set; }
		public VehicleDiagnosticTroubleCodes VehicleDiagnosticTroubleCodes { get; set; }
	}
}
