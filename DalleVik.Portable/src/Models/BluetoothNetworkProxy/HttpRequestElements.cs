/*
 * Replays an HTTP request that was parsed elsewhere through a shared HttpClient, and turns the
 * reply or any failure into an HttpResponseElements. ExecuteRequest drives the flow.
 * PrepareRequest maps the method, builds an absolute URI from URL, the query string and the Host
 * header, and splits the headers between the message and its content. A parse fault skips the send
 * and yields a 400. Every outcome, success or error, ends with the Correlation-Id header copied
 * back onto the response.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.Text;
using System.Threading;

namespace DalleVik.Portable.Models.BluetoothNetworkProxy
{
    public class HttpRequestElements
    {
        /// <summary>
        /// This header is copied from request to response by AddCorrelationIdToResponse and held
        /// back by CopyNonContentHeaders, so it is never forwarded to the remote server.
        /// </summary>
        public const string CorrelationIdHeader = "Correlation-Id";
        HttpClient httpClient;
        public HttpRequestElements()
        {
		    QueryStringArgs = new QueryStringCollection();
            // Header lookups ignore case, so "host" and "Host" reach the same entry, which
            // GetRequestUri and AddCorrelationIdToResponse rely on.
            Headers = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
			// Milliseconds passed to CancelAfter; 10000 gives the remote end ten seconds before
			// the send is cancelled.
			HttpTimeoutLength = 10000;
			// The HttpClient is resolved from the container once per instance and used for the
			// send in ExecuteRequest.
			httpClient = AppIoC.Resolve<HttpClient>();
        }

        public string Method {get;set;}
        public string URL {get;set;}
        public string Version {get;set;}
        public QueryStringCollection QueryStringArgs {get;set;}
        public Dictionary<string, string> Headers {get;set;}
        public int BodySize {get;set;}
        public byte[] BodyData {get;set;}
        public bool ParserFault {get;set;}
        public string ParserFaultReason {get;set;}
		public int HttpTimeoutLength {get;set;}

		public override string ToString()
        {
            return string.Format("[HttpRequestElements: Method={0}, URL={1}, Version={2}, QueryStringArgs={3}, Headers={4}, BodySize={5}]", Method, URL, Version, QueryStringArgs, Headers, BodySize);
        }

        /// <summary>
        /// Failures from the send path are returned as responses, not thrown. A parser fault or an
        /// InvalidOperationException (an unsupported method or a missing Host header from
        /// PrepareRequest) becomes a 400 whose body is the message. Any other exception, including
        /// the cancellation raised once HttpTimeoutLength passes, becomes a 502.
        /// </summary>
        public async Task<HttpResponseElements> ExecuteRequest()
        {
            HttpRequestMessage requestMessage = new HttpRequestMessage();
            HttpResponseMessage responseMessage = new HttpResponseMessage();
            HttpResponseElements responseElements = new HttpResponseElements();

            try
            {
                if (!ParserFault)
                {
                    PrepareRequest(requestMessage);

                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
					// When the token trips, the cancellation exception is not an
					// InvalidOperationException, so it lands in the general catch and is reported
					// as 502.
					cancellationTokenSource.CancelAfter(HttpTimeoutLength);

					responseMessage = await httpClient.SendAsync(requestMessage, cancellationTokenSource.Token).ConfigureAwait(false);
                    // The response has to be read here, before the finally block disposes
                    // responseMessage.
                    await responseElements.LoadFromResponseMessage(responseMessage).ConfigureAwait(false);
                }
                else
                {
                    responseElements.Status = 400;
                    responseElements.BodyData = Encoding.UTF8.GetBytes(ParserFaultReason);
                }
            }
            catch (InvalidOperationException ioe)
            {
                responseElements.Status = 400;
                responseElements.BodyData = Encoding.UTF8.GetBytes(ioe.Message);
            }
            catch (Exception ex)
            {
                responseElements.Status = 502;
                responseElements.BodyData = Encoding.UTF8.GetBytes(ex.Message);
            }
            finally
            {
                requestMessage.Dispose();
                if (responseMessage != null)
                {
                    responseMessage.Dispose();
                }
            }

            // This runs after the try/catch, so 400 and 502 replies also carry the correlation id
            // back.
            AddCorrelationIdToResponse(responseElements);

            return responseElements;
        }

        private void PrepareRequest(HttpRequestMessage requestMessage)
        {
            // Upper-casing makes the verb match case-insensitive, so "get" works. Only GET, PUT,
            // POST and DELETE are accepted; any other verb, such as PATCH, throws and comes back
            // as a 400.
            switch (Method.ToUpper())
            {
                case "GET":
                    requestMessage.Method = HttpMethod.Get;
                    break;
                case "PUT":
                    requestMessage.Method = HttpMethod.Put;
                    break;
                case "POST":
                    requestMessage.Method = HttpMethod.Post;
                    break;
                case "DELETE":
                    requestMessage.Method = HttpMethod.Delete;
                    break;
                default:
                    throw new InvalidOperationException("Unsupported method: '" + Method.ToUpper() + "'");
            }

            requestMessage.RequestUri = new Uri(GetRequestUri());

            // Non-Content headers go on the message itself. Content-* headers can only be attached
            // to a content object, and one exists only when there is a body.
            CopyNonContentHeaders(requestMessage.Headers);

            // Both a non-null buffer and a non-zero BodySize are required. The whole BodyData
            // array is sent; BodySize does not limit its length. Without a body, any Content-*
            // headers are dropped.
            if (BodyData != null && BodySize != 0)
            {
                requestMessage.Content = new ByteArrayContent(BodyData);
                CopyContentHeaders(requestMessage.Content.Headers);
            }
        }

        private void CopyNonContentHeaders(HttpHeaders headers)
        {
            foreach (var headerName in Headers.Keys)
            {
                // Content-* headers are left for CopyContentHeaders, and Correlation-Id is kept
                // local so it is only echoed back.
                if (!headerName.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) && !string.Equals(headerName, CorrelationIdHeader, StringComparison.OrdinalIgnoreCase))
                    headers.Add(headerName, Headers[headerName]);
            }
        }

        private void CopyContentHeaders(HttpHeaders headers)
        {
            foreach (var headerName in Headers.Keys)
            {
                if (headerName.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    headers.Add(headerName, Headers[headerName]);
            }
        }

        private string GetRequestUri()
        {
            var path = URL;
            var queryString = QueryStringArgs.ToString();
            if (!string.IsNullOrWhiteSpace(queryString))
            {
                path = path + "?" + queryString;
            }

            if (Headers.ContainsKey("Host"))
            {
                var host = Headers["Host"];
                // Any Host value containing ":80" is sent over http, and every other host goes
                // over https.
                var protocol = host.Contains(":80") ? "http://" : "https://";

                if (path.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
                {
                    path = path.Replace("http://", protocol);
                }
                else
                {
                    path = protocol + host + path;
                }
            }
            else
            {
                throw new InvalidOperationException("Missing Host header in request.");
            }

            return path;
        }

        private void AddCorrelationIdToResponse(HttpResponseElements responseElements)
        {
            if (Headers.ContainsKey(CorrelationIdHeader))
            {
                responseElements.Headers[CorrelationIdHeader] = Headers[CorrelationIdHeader];
            }
        }
    }
}
