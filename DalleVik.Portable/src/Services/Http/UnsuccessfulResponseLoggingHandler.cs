/*
 * Lets the inner handler run, then logs an error for responses with status 500, including the
 * request URL and the request body when one can be read, and returns the response unchanged.
 * Exceptions from the inner send pass through without logging here, and any failure while building
 * the log entry is swallowed so logging never changes the result.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Splat;
using System.Text;

namespace DalleVik.Portable.Services.Http
{
	public class UnsuccessfulResponseLoggingHandler : DelegatingHandler, IEnableLogger
	{
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var response = await base.SendAsync(request, cancellationToken);

			await HandleLogging(request, response);

			return response;
		}

		private async Task HandleLogging(HttpRequestMessage request, HttpResponseMessage response)
		{
			try
			{
				if (ShouldLogResponse(response))
				{
					var requestUrl = request.RequestUri.ToString();
					var requestContent = await GetRequestContentAsStringAsync(request);

					var messageBuilder = new StringBuilder();
					messageBuilder.AppendLine($"HttpStatusCode: {response.StatusCode}");
					messageBuilder.AppendLine($"RequestUrl: {requestUrl}");

					if (!string.IsNullOrEmpty(requestContent))
						messageBuilder.AppendLine($"RequestContent: {requestContent}");

					// The exception is only a carrier for the message passed to the logger and is
					// never thrown.
					var ex = new Exception(messageBuilder.ToString());
					this.Log().Error(ex, "Unsuccessful Http Status Code");
				}
			}
			catch
			{
				// ignore
			}
		}

		private async Task<string> GetRequestContentAsStringAsync(HttpRequestMessage request)
		{
			if (request?.Content == null)
			{
				return string.Empty;
			}

			try
			{
				// A read failure gives an empty string, which leaves the RequestContent line out
				// of the log.
				return await request.Content.ReadAsStringAsync();
			}
			catch
			{
				return string.Empty;
			}
		}

		private bool ShouldLogResponse(HttpResponseMessage response)
		{
			if (response == null)
			{
				return false;
			}

			try
			{
				if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
				{
					return true;
				}

				return false;
			}
			catch
			{
				// If reading the status throws, the response is logged rather than skipped.
				return true;
			}
		}
	}
}
