/*
 * Helpers that each create a new handler instance and append it to the builder, so the order of
 * these calls sets the order of the chain, the first call's handler running outermost.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Services.Http
{
	public static class HttpMessageHandlerBuilderExtensions
	{
		public static HttpMessageHandlerBuilder AddDiagnosticsHandler(this HttpMessageHandlerBuilder builder)
		{
			return builder.AddHandler(new DiagnosticHandler());
		}

		public static HttpMessageHandlerBuilder AddNetworkConnectivityHandler(this HttpMessageHandlerBuilder builder, INetworkConnectivityService networkConnectivityService)
		{
			return builder.AddHandler(new NetworkConnectivityHandler(networkConnectivityService));
		}

		public static HttpMessageHandlerBuilder AddDefaultSkuHeaderHandler(this HttpMessageHandlerBuilder builder, params string[] baseUrls)
		{
			// Each URL is parsed with new Uri here, so a malformed or relative string throws at
			// this call; a null array gives a handler that adds no headers.
			IEnumerable<Uri> baseUris = baseUrls?.Select(baseUrl => new Uri(baseUrl)) ?? Enumerable.Empty<Uri>();
			return builder.AddHandler(new DefaultSkuHeaderHandler(baseUris));
		}

		public static HttpMessageHandlerBuilder AddUnsuccessfulResponseLoggingHandler(this HttpMessageHandlerBuilder builder)
		{
			return builder.AddHandler(new UnsuccessfulResponseLoggingHandler());
		}
	}
}
