/*
 * Sends an HTTP DELETE for a VIN's owner grant to the roles API and turns the reply into an
 * owner-grant contract. The URL is the owner-grants route plus a query string holding the VIN,
 * resolved against a base URI from app configuration. Failures after a response arrives are logged
 * and come back as null.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using RoleService.Contracts;
using Splat;

namespace DalleVik.Portable.Services
{
	public class DeactivateRideCommandPlusServiceClient : ServiceClientBase, IDeactivateRideCommandPlusServiceClient, IEnableLogger
	{
		#region Fields

		private const string BaseRoute = "api/v1";

		private const string OwnerGrantRoute = BaseRoute + "/owner-grants";

		#endregion Fields

		/// <summary>
		/// A new Uri is built from configuration on each read, so a changed setting applies to the
		/// next request.
		/// </summary>
		protected override Uri BaseUri => new Uri(AppConfig.RolesApiBaseUrl);

		#region Constructors

		public DeactivateRideCommandPlusServiceClient(HttpClient httpClient, IAuthStateService authService) : base(httpClient, authService)
		{ }

		#endregion Constructors

		public async Task<OwnerGrantContract> DeleteOwnerAsync(string vin, CancellationToken cancellationToken = default)
		{
			// Only a non-default token gets a linked source; otherwise null is passed down and the
			// request runs without one.
			var useCancellationToken = cancellationToken != default;
			CancellationTokenSource cancellationTokenSource = null;

			if (useCancellationToken)
			{
				cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(new[] { cancellationToken });
			}

			var qscVin = new QueryStringCollection();
			qscVin["vin"] = vin;

			var endpoint = $"{OwnerGrantRoute}?{qscVin}";

			// The request call sits outside the try, so an error while sending reaches the caller
			// instead of being logged.
			using (var response = await MakeDeleteRequest($"{endpoint}", null, cancellationTokenSource))
			{
				try
				{
					// The body is read before the status check, so a non-success status still
					// throws into the catch and returns null even if a contract was read.
					var resultsContract = await response.DeserializeResponse<OwnerGrantContract>();
					response.EnsureSuccessStatusCode();
					if (resultsContract != null)
					{
						return resultsContract;
					}

					return null;
				}
				catch (Exception ex)
				{
					this.Log().Error(ex, "Failed to delete owner grant");
					return null;
				}
			}
		}
	}
}
