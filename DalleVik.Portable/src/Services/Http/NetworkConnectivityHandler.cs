/*
 * Refuses to send any request while the connectivity service reports that no network call can be
 * made.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Http
{
	public class NetworkConnectivityHandler : DelegatingHandler
	{
		private readonly INetworkConnectivityService networkConnectivityService;

		public NetworkConnectivityHandler(INetworkConnectivityService networkConnectivityService)
		{
			this.networkConnectivityService = networkConnectivityService;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			if (!this.networkConnectivityService.CanMakeNetworkCall())
			{
				// Thrown directly from SendAsync before the inner handler runs; DiagnosticHandler
				// gives it its own log message.
				throw new NetworkUnreachableException();
			}

			return base.SendAsync(request, cancellationToken);
		}
	}
}
