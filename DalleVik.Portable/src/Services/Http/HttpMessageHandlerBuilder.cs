/*
 * Chains delegating handlers in front of a primary handler so the first one added is outermost.
 * With A then B added, the loop sets B's inner handler to the primary and A's to B, so a request
 * flows A, B, primary. A handler that already has an inner handler is rejected, so each instance
 * serves one chain and a second Build on the same builder throws.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace DalleVik.Portable.Services.Http
{
	public class HttpMessageHandlerBuilder
	{
		private readonly HttpMessageHandler primaryHandler;
		private List<DelegatingHandler> additionalHandlers = new List<DelegatingHandler>();

		public HttpMessageHandlerBuilder(HttpMessageHandler primaryHandler)
		{
			this.primaryHandler = primaryHandler;
		}

		public HttpMessageHandlerBuilder AddHandler(DelegatingHandler handler)
		{
			this.additionalHandlers.Add(handler);
			return this;
		}

		public HttpMessageHandler Build()
		{
			// A null primary handler only fails here, not in the constructor.
			var finalizedHandler = primaryHandler ?? throw new ArgumentNullException(nameof(primaryHandler));
			if (this.additionalHandlers.Count > 0)
			{
				for (var i = this.additionalHandlers.Count - 1; i >= 0; i--)
				{
					var localHandler = this.additionalHandlers[i];
					if (localHandler.InnerHandler != null)
					{
						throw new InvalidOperationException("Cannot Reuse Handler: " + localHandler.GetType().Name);
					}

					localHandler.InnerHandler = finalizedHandler;
					finalizedHandler = localHandler;
				}
			}

			return finalizedHandler;
		}
	}
}
