/*
 * Moves HTTP traffic over a Bluetooth link through three background loops. The read loop parses
 * requests from the connection's input stream and queues them. The execute loop takes each request
 * in order, runs it and queues its response. The write loop serializes each response to the output
 * stream. Two AutoResetEvents wake the execute and write loops when their queues gain items.
 * Connect starts the loops only while the connection manager reports a connection, and Disconnect
 * cancels them through their tokens.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.BluetoothNetworkProxy;

namespace DalleVik.Portable
{
    public class BluetoothNetworkProxy : IBluetoothNetworkProxy, ICommonLogger
    {
        private readonly IProxyConnectionManager connectionManager;
        private readonly IThreadInvocationHelper threadHelper;
        /// <summary>
        /// Requests wait here in arrival order between the read loop and the execute loop.
        /// </summary>
        private ConcurrentQueue<HttpRequestElements> BluetoothHttpRequests { get; set; }
        private ConcurrentQueue<HttpResponseElements> BluetoothHttpResponses { get; set; }
        /// <summary>
        /// The log queues are filled only after the matching Enable method is called, and nothing
        /// in this class removes entries from them.
        /// </summary>
        private ConcurrentQueue<HttpResponseElements> BluetoothHttpResponseLog { get; set; }
        private ConcurrentQueue<HttpRequestElements> BluetoothHttpRequestLog { get; set; }
        /// <summary>
        /// An AutoResetEvent set with no waiter stays signaled until the next wait consumes it, so
        /// a response queued before the writer starts waiting still wakes it. Several Sets collapse
        /// into one, which is why the writer checks Count before it waits again.
        /// </summary>
        private AutoResetEvent bluetoothHttpResponseToDeliverEvent = new AutoResetEvent(false);
        /// <summary>
        /// The execute loop waits on this with a 500 ms timeout, so a request is picked up within
        /// half a second even without a signal.
        /// </summary>
        private AutoResetEvent bluetoothHttpRequestMadeEvent = new AutoResetEvent(false);

        private bool enableRequestLogQueue;
        private bool enableResponseLogQueue;

        public BluetoothNetworkProxy(IProxyConnectionManager proxyConnectionManager,
                                     IThreadInvocationHelper threadHelper)
        {
            connectionManager = proxyConnectionManager;
            this.threadHelper = threadHelper;
            BluetoothHttpRequests = new ConcurrentQueue<HttpRequestElements>();
            BluetoothHttpResponses = new ConcurrentQueue<HttpResponseElements>();
            BluetoothHttpRequestLog = new ConcurrentQueue<HttpRequestElements>();
            BluetoothHttpResponseLog = new ConcurrentQueue<HttpResponseElements>();
        }

        private CancellationTokenSource readCancellation;
        private CancellationTokenSource writeCancellation;
        private CancellationTokenSource httpLoopCancellation;

        public async Task Connect()
        {
            // New token sources are made on every Connect, so an earlier Disconnect does not stop
            // the new loops. Each loop is handed its own token, so these new sources do not keep
            // an earlier loop running.
            readCancellation = new CancellationTokenSource();
            writeCancellation = new CancellationTokenSource();
            httpLoopCancellation = new CancellationTokenSource();

            // Task.Delay(0) is already complete, so the method carries on synchronously on the
            // caller's thread.
            await Task.Delay(0);

            if (connectionManager.IsConnected())
            {
                var readToken = readCancellation.Token;
                var writeToken = writeCancellation.Token;
                var httpLoopToken = httpLoopCancellation.Token;
                // Connect does not await these loops. Each keeps running until its own token is
                // cancelled.
                threadHelper.InvokeOnBackgroundThread(() => ReadRequestsFromInputStreamLoop(readToken), readToken).Forget();
                threadHelper.InvokeOnBackgroundThread(() => WriteResponsesToOutputStreamLoop(writeToken), writeToken).Forget();
                threadHelper.InvokeOnBackgroundThread(() => ExecuteHttpRequestsLoop(httpLoopToken), httpLoopToken).Forget();
            }
            else
            {
                // No loops are started. Cancelling the fresh sources leaves the proxy in the same
                // state as after Disconnect.
                Disconnect();
            }
        }

        public void Disconnect()
        {
            // Each loop checks its token only at the top of an iteration, so a parse or request
            // already running finishes first. The write loop's WaitAny includes the token's wait
            // handle and wakes at once. The execute loop may sleep up to 500 ms more.
            readCancellation.Cancel();
            writeCancellation.Cancel();
            httpLoopCancellation.Cancel();
        }

        /// <summary>
        /// Logging can only be switched on here. Items that passed through before the call are not
        /// logged.
        /// </summary>
        public void EnableBluetoothHttpRequestLogQueue()
        {
            enableRequestLogQueue = true;
        }

        public void EnableBluetoothHttpResponseLogQueue()
        {
            enableResponseLogQueue = true;
        }

        public int GetBluetoothHttpRequestLogCount()
        {
            return BluetoothHttpRequestLog.Count();
        }

        public int GetBluetoothHttpResponseLogCount()
        {
            return BluetoothHttpResponseLog.Count();
        }

        public List<HttpResponseElements> GetHttpResponseLogEntries()
        {
            // Enumerating a ConcurrentQueue gives a moment-in-time snapshot, so the list does not
            // change as more responses are logged.
            return BluetoothHttpResponseLog.ToList();
        }

        private void EnqueueBluetoothHttpRequest(HttpRequestElements item)
        {
            // The item is enqueued before the signal, so the woken loop finds it.
            BluetoothHttpRequests.Enqueue(item);
            bluetoothHttpRequestMadeEvent.Set();
        }

        private void EnqueueBluetoothHttpResponse(HttpResponseElements item)
        {
            BluetoothHttpResponses.Enqueue(item);
            bluetoothHttpResponseToDeliverEvent.Set();
        }

        private HttpRequestElements DequeueBluetoothHttpRequest()
        {
            // Returns null on an empty queue, which the execute loop takes as the cue to wait.
            if (!BluetoothHttpRequests.TryDequeue(out var nextRequestForProcessing)) return null;

            return nextRequestForProcessing;
        }

        /// <summary>
        /// The same parser is reused on every pass and is replaced only after an exception,
        /// following a 3 s pause. ProcessInputStream throws while disconnected, so this pause also
        /// limits the loop to one connection check every 3 s when the link is down.
        /// </summary>
        private async Task ReadRequestsFromInputStreamLoop(CancellationToken cancellation)
        {
            var parser = new HttpRequestParser();
            while (!cancellation.IsCancellationRequested)
            {
                try
                {
                    await ProcessInputStream(parser);
                }
                catch (Exception ex)
                {
                    // just dumb read error, likely from bad client, clear read index/buffer and move on
                    var ignore = ex;
                    try
                    {
                        await Task.Delay(3000).ConfigureAwait(false);
                        parser = new HttpRequestParser();
                    }
                    catch (Exception) // intentional pokemon exception
                    {
                    }
                }
            }
        }

        private async Task ProcessInputStream(HttpRequestParser parser)
        {
            if (connectionManager.IsConnected())
            {
                // A new input stream is obtained and disposed on each pass. The predicate lets the
                // parser ask the connection manager whether more data is waiting.
                using (var inputStream = connectionManager.GetInputStream())
                {
                    var read = inputStream.CanTimeout;
                    var elements = await parser.ParseStreamPacket(inputStream, () => connectionManager.IsDataAvailableOnInputStream()).ConfigureAwait(false);

                    if (elements != null)
                    {
                        // Requests from one packet are queued in parse order, and each enqueue
                        // signals the execute loop.
                        foreach (var element in elements)
                        {
                            EnqueueBluetoothHttpRequest(element);
                            if (enableRequestLogQueue)
                                BluetoothHttpRequestLog.Enqueue(element);
                        }
                    }
                    else
                        await Task.Delay(2000).ConfigureAwait(false);
                }
            }
            else
                throw new InvalidOperationException("Can't read while in disconnected state.");
        }

        private async Task WriteResponsesToOutputStreamLoop(CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                try
                {
                    if (connectionManager.IsConnected())
                    {
                        // The wait has no timeout. The thread blocks until
                        // EnqueueBluetoothHttpResponse signals or Disconnect cancels; a cancel
                        // leaves the signal for the next wait.
                        if (BluetoothHttpResponses.Count > 0)
                            await ProcessHttpResponseItem();
                        else
                            WaitHandle.WaitAny(new[] { cancellation.WaitHandle, bluetoothHttpResponseToDeliverEvent });
                    }
                    else
                        WaitHandle.WaitAny(new[] { cancellation.WaitHandle, bluetoothHttpResponseToDeliverEvent });
                }
                catch (Exception ex)
                {
                    var ignore = ex;
                    try
                    {
                        // A failed write leaves the response at the head of the queue until its
                        // retries run out. This pause limits retries to one per second.
                        await Task.Delay(1000).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// The response is peeked rather than dequeued, so a failed write leaves the same object at
        /// the head for the next try. For example, if every write throws, the counter goes 1, 2, 3,
        /// 4 over four attempts. On the fifth call 4 &gt; 3, so the item is removed unwritten.
        /// </summary>
        private async Task ProcessHttpResponseItem()
        {
            if (BluetoothHttpResponses.TryPeek(out var currentResponse))
            {
                // Once BluetoothTransmitRetries is above 3, the write is skipped and the item is
                // dequeued below, which drops it. The counter rises when the serialize or write
                // throws, and when the final dequeue fails or returns a different item.
                if (currentResponse.BluetoothTransmitRetries <= 3)
                {
                    try
                    {
                        var serializedResponse = currentResponse.GetResponseAsBytes();

                        var sw = new System.Diagnostics.Stopwatch();
                        sw.Start();
                        // A new output stream is obtained for each response and disposed once the
                        // write completes.
                        using (var output = connectionManager.GetOutputStream())
                        {
                            await output.WriteAsync(serializedResponse, 0, serializedResponse.Length).ConfigureAwait(false);
                        }
                        sw.Stop();
                    }
                    catch (Exception)
                    {
                        // Rethrown so the write loop pauses a second before the next try.
                        currentResponse.BluetoothTransmitRetries += 1;
                        throw;
                    }
                }

                // Only this method removes responses, so the head should still be the peeked item.
                // Reference equality confirms it.
                var currentRequestFinalDequeue = BluetoothHttpResponses.TryDequeue(out var responseFinalDequeue);

                if (!currentRequestFinalDequeue || !ReferenceEquals(responseFinalDequeue, currentResponse))
                {
                    currentResponse.BluetoothTransmitRetries += 1;
                    throw new InvalidOperationException("Final dequeue didn't succeed or didn't match peek.");
                }

                // The log receives every item removed here, including one dropped after its
                // retries ran out without being written.
                if (enableResponseLogQueue)
                    BluetoothHttpResponseLog.Enqueue(responseFinalDequeue);
            }
        }

        /// <summary>
        /// Requests run one at a time. The next one does not start until the previous response is
        /// queued. If ExecuteRequest throws, the request has already been dequeued, so no response
        /// for it is queued.
        /// </summary>
        private async Task ExecuteHttpRequestsLoop(CancellationToken cancellation)
        {
            while (!cancellation.IsCancellationRequested)
            {
                try
                {
                    var current = DequeueBluetoothHttpRequest();
                    if (current != null)
                    {
                        var stopwatch = new System.Diagnostics.Stopwatch();
                        stopwatch.Start();
                        var response = await current.ExecuteRequest().ConfigureAwait(false);
                        stopwatch.Stop();
                        EnqueueBluetoothHttpResponse(response);
                    }
                    else
                        bluetoothHttpRequestMadeEvent.WaitOne(500);
                }
                catch (Exception ex)
                {
                    var ignore = ex;
                    // ignore errors pulling/processing http requests, not killing this function
                }
            }
        }
    }
}
