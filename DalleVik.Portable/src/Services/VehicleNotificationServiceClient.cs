/*
 * Fetches the service bulletins for one VIN with a GET, so that VIN ABC becomes
 * v1/servicebulletins/ABC, and deserializes the reply. A non-success status, a send error or a
 * body that fails to parse is logged as a warning and returned as null.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Services
{
	public class VehicleNotificationServiceClient : ServiceClientBase, IEnableLogger
	{
		#region Fields

		private string controllerName = @"v1/servicebulletins";

		#endregion Fields

		#region Constructors

		public VehicleNotificationServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
		{
		}

		#endregion Constructors

		#region Methods

		public async Task<ServiceBulletinDto> Get(string vin, CancellationTokenSource tokenSource = null)
		{
			var endPoint = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", controllerName, vin);

			try
			{
				using (var response = await MakeGetRequest(endPoint, tokenSource))
				{
					response.EnsureSuccessStatusCode();
					return await response.DeserializeResponse<ServiceBulletinDto>();
				}
			}
			catch (Exception e)
			{
				this.Log().Warn($"Failed to retrieve service bulletins for vin '{vin}'.  {e.Message}");
			}

			return null;
		}

		#endregion Methods
	}
}
