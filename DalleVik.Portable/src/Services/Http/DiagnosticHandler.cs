/*
 * Wraps every request with debug logging and, when profiling is enabled, records the call's id,
 * method, start time, path, request and response sizes and status, plus its duration as a method
 * call. Failed sends are logged and recorded, then rethrown unchanged.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Splat;
using System.Diagnostics;
using System.Net;

namespace DalleVik.Portable.Services.Http
{
	public class DiagnosticHandler : DelegatingHandler, IEnableLogger
	{
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var requestId = DiagnosticsLogger.NextNetworkCallId;
			var start = DateTime.UtcNow;
			// Only the path is recorded, without host or query string, while the debug tag
			// includes the query.
			var logUrl = request.RequestUri.AbsolutePath;
			var logMsg = string.Empty;
			var method = request.Method.ToString();
			var tag = (method + " " + request.RequestUri.PathAndQuery);
			HttpResponseMessage response = null;
			try
			{
				this.Log().Debug(tag + "Attempting Request");
				response = await base.SendAsync(request, cancellationToken);
			}
			catch (Exception ex)
			{
				// The exception is logged and recorded, then rethrown to the caller.
				this.Log().Debug(tag + " Exception thrown: " + ex.Message);
				logMsg = GetLogMsg(ex);
				// This record is made whether or not profiling is enabled; with profiling on, the
				// finally block records the call again with the same message.
				DiagnosticsLogger.RecordNetworkCall(requestId, method, start, logUrl, 0, 0, logMsg);
				throw;
			}
			finally
			{
				this.Log().Debug($"{tag} Response: {response}");
				if (DiagnosticsLogger.IsProfilingEnabled)
				{
					// Sizes are byte counts, read by buffering the content; 0 means no content and
					// -1 means reading failed.
					var reqSize = await GetContentSize(request?.Content);
					if (response != null)
					{
						var respSize = await GetContentSize(response?.Content);
						// Status is left null for 200 and 204; any other code is recorded by its
						// enum name, such as "NotFound" for 404.
						var respStatus = (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent) ? null : Enum.GetName(typeof(HttpStatusCode), response.StatusCode);
						DiagnosticsLogger.RecordNetworkCall(requestId, method, start, logUrl, reqSize, respSize, respStatus);
					}
					else
					{
						DiagnosticsLogger.RecordNetworkCall(requestId, method, start, logUrl, reqSize, 0, logMsg);
					}
					//record method call duration in extended diagnostics
					DiagnosticsLogger.RecordMethodCall(start, method + "-SendAsync-" + logUrl);
				}
			}

			return response;
		}

		private string GetLogMsg(Exception ex)
		{
			// This is the exception NetworkConnectivityHandler throws when no call may be made, so
			// it gets a fixed message instead of its own.
			if (ex is NetworkUnreachableException)
			{
				return ("Network Unavailable: Determined No Connection");
			}

			return ex.Message ?? "[Unknown Failure]";
		}

		private async Task<int> GetContentSize(HttpContent content)
		{
			try
			{
				if (content == null)
				{
					return 0;
				}

				var data = await content.ReadAsByteArrayAsync();
				return data.Length;
			}
			catch (Exception)
			{
				// A read failure pauses an attached debugger but still returns -1 instead of
				// throwing.
				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}
			}

			return -1;
		}
	}
}
