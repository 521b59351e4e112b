/*
 * Passes owner-grant deletion for a VIN straight to the injected client and returns its contract
 * unchanged, so the logging and null-on-failure behavior all come from that client.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using RoleService.Contracts;

namespace DalleVik.Portable.Services
{
	public class DeactivateRideCommandPlusService : IDeactivateRideCommandPlusService
	{
		private IDeactivateRideCommandPlusServiceClient deactivateRideCommandPlusServiceClient;

		public DeactivateRideCommandPlusService(IDeactivateRideCommandPlusServiceClient deactivateRideCommandPlusServiceClient)
		{
			this.deactivateRideCommandPlusServiceClient = deactivateRideCommandPlusServiceClient;
		}

		/// <summary>
		/// The VIN and cancellation token pass through as given, and any exception the client
		/// throws reaches the caller.
		/// </summary>
		public async Task<OwnerGrantContract> DeleteOwnerAsync(string vin, CancellationToken cancellationToken = default)
		{
			return await deactivateRideCommandPlusServiceClient.DeleteOwnerAsync(vin, cancellationToken);
		}
	}
}
