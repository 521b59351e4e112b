/*
 * Stamps outgoing requests to the configured API hosts with a message id, client id, SKU and
 * Accept-Language header, and passes requests to other hosts through unchanged. When a request has
 * a body, the first three go on the content headers, otherwise on the request headers. Values
 * already present are never overwritten. The same message id is also added to the response when
 * the server did not echo one, so callers can match the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Http
{
	public class DefaultSkuHeaderHandler : DelegatingHandler
	{
		private const string MessageIdHeader = "Ext-Msg-Id";
		private const string MessageClientIdHeader = "Ext-Client-Id";
		private const string MessageSkuHeader = "Ext-Sku";
		private const string MessageLanguageHeader = "Accept-Language";

		private readonly IList<Uri> baseUris;

		public DefaultSkuHeaderHandler(IEnumerable<Uri> baseUris)
		{
			// An existing list is reused rather than copied; a null argument gives an empty list,
			// so no request gets these headers.
			this.baseUris = baseUris as IList<Uri> ?? baseUris?.ToList() ?? new List<Uri>();
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// Only the host is compared, so scheme, port and path of the base URIs do not matter.
			if (this.baseUris.Count > 0 && this.baseUris.Any(baseUri => baseUri.Host == request.RequestUri.Host))
			{
				return SendAsyncWithDefaultSkuHeaders(request, cancellationToken);
			}

			return base.SendAsync(request, cancellationToken);
		}

		private async Task<HttpResponseMessage> SendAsyncWithDefaultSkuHeaders(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// One id per call, shared by the request header and the response header.
			var externalId = Guid.NewGuid();
			if (request.Content != null)
			{
				if (!request.Content.Headers.Contains(MessageIdHeader))
				{
					request.Content.Headers.Add(MessageIdHeader, externalId.ToString());
				}
				if (!request.Content.Headers.Contains(MessageClientIdHeader))
				{
					request.Content.Headers.Add(MessageClientIdHeader, AppConfig.ExternalLogClientId);
				}
				if (!request.Content.Headers.Contains(MessageSkuHeader))
				{
					request.Content.Headers.Add(MessageSkuHeader, AppConfig.AppSku.ToString());
				}
			}
			else
			{
				if (!request.Headers.Contains(MessageIdHeader))
				{
					request.Headers.Add(MessageIdHeader, externalId.ToString());
				}
				if (!request.Headers.Contains(MessageClientIdHeader))
				{
					request.Headers.Add(MessageClientIdHeader, AppConfig.ExternalLogClientId);
				}
				if (!request.Headers.Contains(MessageSkuHeader))
				{
					request.Headers.Add(MessageSkuHeader, AppConfig.AppSku.ToString());
				}
			}

			// Accept-Language always goes on the request headers, using the culture name, such as
			// "en-US".
			if (!request.Headers.Contains(MessageLanguageHeader))
			{
				request.Headers.Add(MessageLanguageHeader, AppConfig.DeviceCultureInfo.Name);
			}

			HttpResponseMessage message = await base.SendAsync(request, cancellationToken);
			// Added only if the server did not already return its own message id.
			if (!message.Headers.Contains(MessageIdHeader))
			{
				message.Headers.Add(MessageIdHeader, externalId.ToString());
			}

			return message;
		}
	}
}
