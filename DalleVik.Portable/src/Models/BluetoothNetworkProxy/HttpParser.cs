/*
 * Parses raw HTTP/1.x requests arriving as bytes on a stream, and builds HTTP responses to write
 * back as bytes. HttpRequestParser is a byte-at-a-time state machine: ParseStreamPacket reads into
 * readBuffer, and ParseBuffer sends each byte to the method for the current ParsingState. Those
 * methods append to the HttpRequestElements being built and move the state from method, through
 * URL, query, version and headers, to body and then Complete. All parser progress lives in fields,
 * so a request split across several reads resumes on the next call. HttpResponseElements is filled
 * from an HttpResponseMessage and serialized by GetResponseAsBytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.BluetoothNetworkProxy
{
    public class HttpRequestParser
    {
        private enum ResponseCode
        {
            OK = 200,
            BadRequest = 400,
            NotFound = 404
        }

        /// <summary>
        /// Wait and Release bracket each read-and-parse pass, so that passes touching the shared
        /// buffer and state fields do not interleave.
        /// </summary>
        SafeMutex processLoopSlim = new SafeMutex(50000);

        /// <summary>
        /// States follow the order of a request: Method, Url, optional UrlParam/UrlValue pairs,
        /// Version, alternating HeaderKey/HeaderValue, then Body. Complete also marks an idle
        /// parser, which is why the parser starts in that state.
        /// </summary>
        private enum ParsingState
        {
            Method,
            Url,
            UrlParam,
            UrlValue,
            Version,
            HeaderKey,
            HeaderValue,
            Body,
            Complete,
            Error
        }

        /// <summary>
        /// Count of valid bytes in readBuffer from the last stream read. Bytes from
        /// currentReadIndex up to this count are still unparsed.
        /// </summary>
        private int numberOfBytesReadOffReadStream = 0;
        private int currentReadIndex = 0;
        /// <summary>
        /// Number of body bytes copied into request.BodyData so far.
        /// </summary>
        private int requestBodyIndex = 0;

        private HttpRequestElements request = new HttpRequestElements(); //Holds assembled Http Request as it's built
        private ParsingState currentParserState = ParsingState.Complete; //Tracking the current parsing state of the request
        /// <summary>
        /// Replaced by a fresh 8192-byte array before each stream read, so the 4096-byte size here
        /// matters only until the first read.
        /// </summary>
        private byte[] readBuffer = new byte[4096];

        private string curQueryValue = string.Empty; //Tracking the currently read value
        private string curQueryKey = string.Empty; //Tracking the key of the currently read value

        /// <summary>
        /// Parses leftover bytes from an earlier call, or reads new ones, until a request completes
        /// with nothing left over, the stream returns 0 bytes, or isDataAvailable reports false.
        /// Returns every request completed during the call, possibly none, or null if no data was
        /// available on entry. Example: one read holding two bodiless GET requests completes the
        /// first, resets on the leftovers, completes the second, and returns both.
        /// </summary>
        public async Task<List<HttpRequestElements>> ParseStreamPacket(Stream readStream, Func<bool> isDataAvailable = null)
        {
            if (isDataAvailable == null)
                isDataAvailable = () => true;

            if (!isDataAvailable())
                return null;
            
            // Start a fresh request only when the previous one finished or failed. Any other state
            // means a partial request from the last call is resumed where it stopped.
            if(currentParserState == ParsingState.Complete || currentParserState == ParsingState.Error)
                InitializeParserState();

            int totalBytesRead = 0;
            var requests = new List<HttpRequestElements>();

            do
            {
                processLoopSlim.Wait();

                try
                {
                    //Previous FillBuffer has remaining data in the buffer that hasn't been consumed
                    if (currentReadIndex < numberOfBytesReadOffReadStream)
                        totalBytesRead = numberOfBytesReadOffReadStream - currentReadIndex;
                    else
                    {
                        //Read all the Bytes off the Message Content Stream
                        readBuffer = new byte[8192];

                        currentReadIndex = 0;
                        try
                        {
                            numberOfBytesReadOffReadStream = await readStream.ReadAsync(readBuffer, 0, readBuffer.Length);
                        }
                        catch (Exception e)
                        {
                            // A failed read is not rethrown; the pass waits one second and carries
                            // on.
                            await Task.Delay(1000);
                        }
                        totalBytesRead += numberOfBytesReadOffReadStream;
                    }

                    // Consumes bytes until the buffer is used up or the request reaches Complete,
                    // whichever comes first.
                    ParseBuffer();

                    if (currentParserState == ParsingState.Error)
                    {
                        request.ParserFault = true;
                        request.ParserFaultReason =
                            "Not able to parse request: " + request.ToString() + ".  Final ParserState: " + currentParserState;                        
                    }

                    // Only completed requests are handed back. A partial one stays in the request
                    // field for the next pass or call.
                    if(currentParserState == ParsingState.Complete)
                        requests.Add(request);

                    // If the completed request did not use up the buffer, the remaining bytes
                    // belong to a following request. Resetting the state to Method keeps the loop
                    // going to parse them; with no leftovers the state stays Complete and the loop
                    // ends.
                    if (currentReadIndex < numberOfBytesReadOffReadStream && currentParserState == ParsingState.Complete)
                        InitializeParserState();
                }
                finally
                {
                    // Released in finally, so an exception thrown by a parse method, such as the
                    // one for chunked encoding, still reaches Release.
                    processLoopSlim.Release();
                }

            } while (numberOfBytesReadOffReadStream > 0 && currentParserState != ParsingState.Complete && isDataAvailable());

            return requests;
        }

        private bool IsTaskFinished(Task task)
        {
            if (task == null)
                return false;

            return task.Status == TaskStatus.RanToCompletion || task.Status == TaskStatus.Faulted || task.Status == TaskStatus.Canceled;
        }

        /// <summary>
        /// Runs one parse step per iteration. Each step consumes at most one byte, except
        /// ParseBody, which copies a block.
        /// </summary>
        private void ParseBuffer()
        {
            while (currentReadIndex < numberOfBytesReadOffReadStream && currentParserState != ParsingState.Complete)
            {
                switch (currentParserState)
                {
                    case ParsingState.Method:
                        ParseMethod();
                        break;
                    case ParsingState.Url:
                        ParseUrl();
                        break;
                    case ParsingState.UrlParam:
                        ParseUrlParameterKey();
                        break;
                    case ParsingState.UrlValue:
                        ParseUrlParameterValue();
                        break;
                    case ParsingState.Version:
                        ParseVersion();
                        break;
                    case ParsingState.HeaderKey:
                        ParseHeaderKey();
                        break;
                    case ParsingState.HeaderValue:
                        ParseHeaderValue();
                        break;
                    case ParsingState.Body:
                        ParseBody();
                        break;
                    case ParsingState.Complete:
                        break;                    
                }
            }
        }

        /// <summary>
        /// Resets per-request state but not the buffer indices, so unread bytes in readBuffer carry
        /// over into the new request.
        /// </summary>
        private void InitializeParserState()
        {
            //Parser Logic
            request = new HttpRequestElements();
            currentParserState = ParsingState.Method;
            curQueryValue = string.Empty;
            curQueryKey = string.Empty;
            requestBodyIndex = 0;
        }

        /// <summary>
        /// Copies as many body bytes as both the remaining body and the unread buffer allow, so a
        /// body split across reads builds up over several passes. Example: with BodySize 10000 and
        /// 3000 bytes buffered, it copies 3000 and stays in Body; later reads supply the remaining
        /// 7000.
        /// </summary>
        private void ParseBody()
        {
            if (request.BodySize != 0)
            {
                int bytesToCopy = Math.Min(request.BodySize - requestBodyIndex, numberOfBytesReadOffReadStream - currentReadIndex);
                EnsureBodyCapacity(requestBodyIndex + bytesToCopy);
                Array.Copy(readBuffer, currentReadIndex, request.BodyData, requestBodyIndex, bytesToCopy);
                requestBodyIndex += bytesToCopy;
                currentReadIndex += bytesToCopy;
                if (request.BodySize <= requestBodyIndex)
                    currentParserState = ParsingState.Complete;
                    
            }
            else
            {
                currentParserState = ParsingState.Complete;
                
            }
        }

        /// <summary>
        /// Grows BodyData to at least requiredSize by doubling, capped at BodySize; the long cast
        /// keeps the doubling from overflowing. Example: length 8192, required 9000 and BodySize
        /// 10000 give max(9000, 16384) = 16384, then min(10000, 16384) = 10000.
        /// </summary>
        private void EnsureBodyCapacity(int requiredSize)
        {
            var bodyData = request.BodyData ?? new byte[0];
            if (bodyData.Length >= requiredSize)
                return;

            var newSize = (int)Math.Min(request.BodySize, Math.Max(requiredSize, (long)bodyData.Length * 2));
            Array.Resize(ref bodyData, newSize);
            request.BodyData = bodyData;
        }

        /// <summary>
        /// Builds a header value one byte at a time. "\r" is skipped, and "\n" stores the key/value
        /// pair; if a header name repeats, only its first value is kept.
        /// </summary>
        private void ParseHeaderValue()
        {
            if (IsNullChar())
                return;

            //For Carriage Returns, skip this character
            if (readBuffer[currentReadIndex] == '\r')
            {
                currentReadIndex++;
                return;
            }

            //Check the see if we are at the end of this line.  If so, save off the current Query Value, clear the
            //header name and value and change state to reading the next query key
            if (readBuffer[currentReadIndex] == '\n')
            {
                currentReadIndex++;
                if (!request.Headers.ContainsKey(curQueryKey))
                    request.Headers.Add(curQueryKey, curQueryValue);

                // Only the key is cleared here; the value is cleared when ParseHeaderKey reaches
                // the space after the next colon.
                curQueryKey = string.Empty;

                currentParserState = ParsingState.HeaderKey;
            }
            else
            {
                //record the current header value
                curQueryValue = curQueryValue + (char)readBuffer[currentReadIndex++];
            }
        }

        /// <summary>
        /// Reads a header name byte by byte. A "\n" seen in this state is the blank line that ends
        /// the headers, because the previous line's "\n" already switched from HeaderValue to
        /// HeaderKey. The colon is dropped, and the value starts only after a space.
        /// </summary>
        private void ParseHeaderKey()
        {
            if (IsNullChar())
                return;

            if (readBuffer[currentReadIndex] == '\r')
            {
                currentReadIndex++;
                return;
            }
            if (readBuffer[currentReadIndex] == '\n')
            {
                currentReadIndex++;

                //If this is a Post Method, it will have a Content-Length header whose value specifies the size of the body.
                //Retrieving this value and parsing the body is really the only way to parse the request body
                if (request.Headers.ContainsKey("Content-Length"))
                {
                    // Convert.ToInt32 throws FormatException on a non-numeric value; a negative
                    // length is rejected just below.
                    request.BodySize = Convert.ToInt32(request.Headers["Content-Length"]);

                    if (request.BodySize < 0)
                        throw new InvalidDataException("Invalid Content-Length header.");

                    // The first body array is capped at the buffer length, and EnsureBodyCapacity
                    // enlarges it as more data arrives.
                    if (request.BodySize > 0)
                        request.BodyData = new byte[Math.Min(request.BodySize, readBuffer.Length)];

                    currentParserState = request.BodySize > 0 ? ParsingState.Body : ParsingState.Complete;
                }

                    //Deal with chunked data
                else if (request.Headers.ContainsKey("Transfer-Encoding"))
                {
                    // A chunked body is rejected with an exception that propagates out of
                    // ParseStreamPacket.
                    if (request.Headers["Transfer-Encoding"].ToLower() == "chunked")
                        throw new InvalidOperationException("Chunked encoding not currently supported.");
                }
                else
                {
                    currentParserState = ParsingState.Complete;
                }
            }
            else if (readBuffer[currentReadIndex] == ':')
            {
                currentReadIndex++;
            }
            else if (readBuffer[currentReadIndex] == ' ')
            {
                currentReadIndex++;

                //Reset Query Value
                curQueryValue = string.Empty;
                currentParserState = ParsingState.HeaderValue;
            }
            else
            {
                curQueryKey = curQueryKey + (char)readBuffer[currentReadIndex++];
            }
        }

        /// <summary>
        /// Collects the version text, such as "HTTP/1.1", up to the end of the line, then starts on
        /// the headers.
        /// </summary>
        private void ParseVersion()
        {
            if (IsNullChar())
                return;

            if (readBuffer[currentReadIndex] == '\r')
            {
                currentReadIndex++;
                return;
            }
            if (readBuffer[currentReadIndex] == '\n')
            {
                currentReadIndex++;

                curQueryKey = string.Empty;
                currentParserState = ParsingState.HeaderKey;
            }
            else
            {
                request.Version = request.Version + (char)readBuffer[currentReadIndex++];
            }
        }

        /// <summary>
        /// Reads a query value. "&amp;" stores the pair and starts the next key; a space stores it
        /// and ends the request target. Keys and values are URL-decoded before storing, and a
        /// repeated key joins its values with ", ". Example: "?a=1&amp;a=2" gives a = "1, 2".
        /// </summary>
        private void ParseUrlParameterValue()
        {
            if (IsNullChar())
                return;

            if (readBuffer[currentReadIndex] == '&')
            {
                currentReadIndex++;
                curQueryKey = UrlDecode(curQueryKey);
                curQueryValue = UrlDecode(curQueryValue);
                if (request.QueryStringArgs.ContainsKey(curQueryKey))
                    request.QueryStringArgs[curQueryKey] = request.QueryStringArgs[curQueryKey] + ", " + curQueryValue;
                else
                    request.QueryStringArgs[curQueryKey] = curQueryValue;

                curQueryKey = string.Empty;
                currentParserState = ParsingState.UrlParam;
            }
            else if (readBuffer[currentReadIndex] == ' ')
            {
                currentReadIndex++;
                curQueryKey = UrlDecode(curQueryKey);
                curQueryValue = UrlDecode(curQueryValue);

                if (request.QueryStringArgs.ContainsKey(curQueryKey))
                    request.QueryStringArgs[curQueryKey] = request.QueryStringArgs[curQueryKey] + ", " + curQueryValue;
                else
                    request.QueryStringArgs[curQueryKey] = curQueryValue;
                request.URL = UrlDecode(request.URL);
                currentParserState = ParsingState.Version;
            }
            else
            {
                curQueryValue = curQueryValue + (char)readBuffer[currentReadIndex++];
            }
        }

        /// <summary>
        /// A key followed directly by a space, with no "=", ends the target without being added to
        /// QueryStringArgs.
        /// </summary>
        private void ParseUrlParameterKey()
        {
            if (IsNullChar())
                return;

            if (readBuffer[currentReadIndex] == '=')
            {
                currentReadIndex++;
                curQueryValue = string.Empty;
                currentParserState = ParsingState.UrlValue;
            }
            else if (readBuffer[currentReadIndex] == ' ')
            {
                currentReadIndex++;

                request.URL = UrlDecode(request.URL);
                currentParserState = ParsingState.Version;
            }
            else
            {
                curQueryKey = curQueryKey + (char)readBuffer[currentReadIndex++];
            }
        }

        /// <summary>
        /// Appends path bytes to request.URL. "?" starts the query, whose pairs go to
        /// QueryStringArgs rather than URL, and a space ends the target. The path is URL-decoded
        /// once it is complete.
        /// </summary>
        private void ParseUrl()
        {
            if (IsNullChar())
                return;
            
            if (readBuffer[currentReadIndex] == '?')
            {
                currentReadIndex++;
                curQueryKey = string.Empty;
                currentParserState = ParsingState.UrlParam;
            }
            else if (readBuffer[currentReadIndex] == ' ')
            {
                currentReadIndex++;

                request.URL = UrlDecode(request.URL);
                currentParserState = ParsingState.Version;
            }
            else
            {
                request.URL = request.URL + (char)readBuffer[currentReadIndex++];
            }
        }

        private void ParseMethod()
        {
            if (IsNullChar())
                return;

            if (readBuffer[currentReadIndex] == ' ')
            {
                currentReadIndex++;
                currentParserState = ParsingState.Url;
            }
            else
            {
                request.Method = request.Method + (char)readBuffer[currentReadIndex++];
            }
        }

        private string UrlDecode(string stringToUnescape)
        {
            return UrlDecodeForPost(stringToUnescape).Replace("%21", "!").Replace("%2A", "*").Replace("%27", "'").Replace("%28", "(").Replace("%29", ")");
        }

        /// <summary>
        /// Turns "+" into a space before percent-decoding, so "a+b%20c" becomes "a b c".
        /// </summary>
        private string UrlDecodeForPost(string stringToUnescape)
        {
            stringToUnescape = stringToUnescape.Replace("+", " ");
            return Uri.UnescapeDataString(stringToUnescape);
        }

        /// <summary>
        /// Zero bytes are consumed and ignored in every state except Body. Returning true ends the
        /// current step, so ParseBuffer checks the bounds again before reading the next byte.
        /// </summary>
        private bool IsNullChar()
        {
            if (readBuffer[currentReadIndex] == 0)
            {
                currentReadIndex++;
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Holds an HTTP response to send back and serializes it. responseStatus supplies the
    /// status-line text for the codes it lists.
    /// </summary>
    public class HttpResponseElements
    {
        private static Dictionary<int, string> responseStatus;
        static HttpResponseElements()
        {
            responseStatus = new Dictionary<int, string>();

            responseStatus.Add(200, "200 OK");
            responseStatus.Add(201, "201 Created");
            responseStatus.Add(202, "202 Accepted");
            responseStatus.Add(204, "204 No Content");
            responseStatus.Add(301, "301 Moved Permanently");
            responseStatus.Add(302, "302 Redirection");
            responseStatus.Add(304, "304 Not Modified");
            responseStatus.Add(400, "400 Bad Request");
            responseStatus.Add(401, "401 Unauthorized");
            responseStatus.Add(403, "403 Forbidden");
            responseStatus.Add(404, "404 Not Found");
            responseStatus.Add(500, "500 Internal Server Error");
            responseStatus.Add(501, "501 Not Implemented");
            responseStatus.Add(502, "502 Bad Gateway");
            responseStatus.Add(503, "503 Service Unavailable");
            responseStatus.Add(504, "504 Gateway Timeout");

        }

        public HttpResponseElements()
        {
            //Ignore header case change when writing out the response to the device
            Headers = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            // Default version, so GetResponseAsBytes writes "HTTP/1.1" when the response was not
            // loaded from a message.
            Version = "1.1";
        }

        /// <summary>
        /// Copies the version, the status code, the response headers and the whole body from an
        /// HttpResponseMessage. Headers is replaced with a new case-sensitive dictionary, and only
        /// response.Headers are iterated, so headers on response.Content are not included. Headers
        /// with several values are joined with ", ".
        /// </summary>
        public async Task LoadFromResponseMessage(HttpResponseMessage response)
        {
            Headers = new Dictionary<string, string>();
            Version = response.Version.ToString();
            Status = (int) response.StatusCode;
            foreach (var header in response.Headers)
            {
                Headers[header.Key] = string.Join(", ", header.Value);
            }

            var content = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

            BodyData = content;
        }

        //Status should be a three digit number
        public int Status { get; set; }

        //The version of Http i.e 1.1
        public string Version { get; set; }

        //Headers for the Http response.  Transfer-Encoding is not written out because there is no consumer at the other end.
        public Dictionary<string, string> Headers { get; set; }

        //Binary data of the body
        public byte[] BodyData { get; set; }

        public int BluetoothTransmitRetries { get; set; }

        /// <summary>
        /// Writes "HTTP/&lt;Version&gt; &lt;status&gt;", every header except Transfer-Encoding and
        /// Content-Length, a Content-Length computed from BodyData, a blank line and then the body.
        /// Example: Status 200, Version 1.1 and a 5-byte body start with "HTTP/1.1 200 OK" and
        /// include "Content-Length: 5". BodyData must be non-null.
        /// </summary>
        public byte[] GetResponseAsBytes()
        {
            // A stored Content-Length that disagrees with the body length throws instead of being
            // quietly replaced.
            if (Headers.ContainsKey("Content-Length") && int.Parse(Headers["Content-Length"]) != BodyData.Length)
                throw new InvalidDataException("Content-Length header does not much BodyData length");
            
            using (var memStream = new MemoryStream())
            {
                // An unset status is sent as 502 Bad Gateway and is also stored back into Status.
                if (Status == 0)
                    Status = (int) HttpStatusCode.BadGateway;

                // Codes missing from the table are written as the bare number followed by a space,
                // e.g. "418 ".
                StringBuilder builder = new StringBuilder("HTTP/" + Version + " " + (responseStatus.ContainsKey(Status) ? responseStatus[Status] : Status + " ") + "\r\n");

                foreach (string key in Headers.Keys)
                {
                    // Content-Length is skipped here because it is written from the actual body
                    // length just below.
                    if (!key.StartsWith("Transfer-Encoding", StringComparison.CurrentCultureIgnoreCase) &&
                        !key.StartsWith("Content-Length", StringComparison.CurrentCultureIgnoreCase))
                    builder.Append(key + ": " + Headers[key] + "\r\n");
                }
                
                builder.Append("Content-Length: " + BodyData.Length.ToString() + "\r\n");
                
                builder.Append("\r\n");

                var headerBytes = Encoding.UTF8.GetBytes(builder.ToString());
                memStream.Write(headerBytes, 0, headerBytes.Length);
                memStream.Write(BodyData, 0, BodyData.Length);

                memStream.Position = 0;
                var retVal = new byte[memStream.Length];
                memStream.Read(retVal, 0, (int)memStream.Length);
                return retVal;
            }
        }
    }
}
