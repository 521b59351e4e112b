/*
 * Speaks a line-based text protocol over a Bluetooth connection. Commands and queries are written
 * as comma-separated UTF-8 lines ending in CRLF. A background read loop, started in the
 * constructor, splits incoming bytes into lines, turns each line into a TextProtocolMessage and
 * publishes the recognized ones on the event hub. SendCommand and GetValue wait on readSlim, so
 * requests run one at a time. GetValue also sets readReceipt, which the read loop completes with
 * the next reply line and FailAfterTimeout completes with null after one second.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.Messages;

#endregion

namespace DalleVik.Portable.Bluetooth
{
    public class TextProtocolHandler : IProtocolHandler, IDisposable
    {
        /// <summary>
        /// Outgoing lines are built as "CMD,..." or "CMD,GET,..."; incoming status lines begin with
        /// "STS," and are matched by BuildMessage.
        /// </summary>
        const string Status = "STS";
        const string Winch = "WINCH_STATE";
        const string WinchNotInstalled = "WINCH_NOT_INSTALLED";
        const string WinchStopped = "WINCH_STOPPED";
        const string Plow = "PLOW_MODE";
        const string Command = "CMD";
        const string CommandGet = "CMD,GET";
        const string WinchIn = "WINCH_IN";
        const string WinchOut = "WINCH_OUT";
        const string WinchStop = "WINCH_STOP";
        const string Vin = "VIN";
        /// <summary>
        /// Ends every outgoing line and separates incoming lines.
        /// </summary>
        const string End = "\r\n";

        IConnectionManager connectionManager;
        IEventHub eventHub;
        IThreadInvocationHelper threadHelper;
        /// <summary>
        /// readSlim serializes SendCommand and GetValue; cancelSlim guards readReceipt between
        /// Reset and the timeout task.
        /// </summary>
        static SafeMutex readSlim;
        static SafeMutex cancelSlim;

        /// <summary>
        /// Non-null only while a GetValue call waits; the read loop uses it to tell that a query
        /// expects a reply.
        /// </summary>
        TaskCompletionSource<TextProtocolMessage> readReceipt;
        CancellationTokenSource readCancellation;

        public TextProtocolHandler(IConnectionManager connectionManager, IEventHub eventHub, IThreadInvocationHelper threadHelper)
        {
            readSlim = new SafeMutex();
            cancelSlim = new SafeMutex();
            this.connectionManager = connectionManager;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;

            readCancellation = new CancellationTokenSource();
            // The loop starts only here; if the connection is not up at this moment, its outer
            // condition fails at once and nothing in this class starts it again.
            threadHelper.InvokeOnBackgroundThread(async () => await InputStreamLoop(), readCancellation.Token).Forget();
        }

        public void Dispose()
        {
            // Cancelling interrupts the pending ReadAsync and ends both read loops; a null
            // connectionManager also fails the outer loop's condition.
            readCancellation.Cancel();
            connectionManager = null;
        }

        public async Task KeepAlive()
        {
            // Sends ten IsWinchInstalled queries (i runs from 0 to 9), each followed by a
            // one-second pause, and each query can wait up to a second for its reply.
            for(int i = 0; i <= 9; i++)
            {
                await GetValue(BluetoothCommand.IsWinchInstalled);
                await Task.Delay(1000);
            }
        }

        public async Task SendCommand(BluetoothCommand command)
        {
            var isLocked = false;
            try
            {
                // isLocked records whether WaitAsync reported the lock as taken, and finally
                // releases only in that case.
                isLocked = await readSlim.WaitAsync();
                string toSend = String.Empty;
                // Example: WinchIn sends "CMD,WINCH_IN\r\n". Any other command leaves toSend empty
                // and writes nothing.
                if (command == BluetoothCommand.WinchIn)
                {
                    toSend = $"{Command},{WinchIn}{End}";
                }
                else if (command == BluetoothCommand.WinchOut)
                {
                    toSend = $"{Command},{WinchOut}{End}";
                }
                else if (command == BluetoothCommand.WinchStop)
                {
                    toSend = $"{Command},{WinchStop}{End}";
                }

                if (toSend.Length > 0)
                {
                    var bytes = Encoding.UTF8.GetBytes(toSend);
                    await OutputStreamLoop(bytes).ConfigureAwait(false);
                }
            }
            finally
            {
                if (isLocked)
                {
                    readSlim.Release();
                }
            }
        }

        public async Task<TextProtocolMessage> GetValue(BluetoothCommand command)
        {
            TextProtocolMessage response = null;
            var isLocked = false;
            try
            {
                isLocked = await readSlim.WaitAsync();
                string toSend = string.Empty;

                // Example: IsInPlowMode sends "CMD,GET,PLOW_MODE\r\n". Any other command skips the
                // write and returns null without waiting.
                if (command == BluetoothCommand.IsInPlowMode)
                {
                    toSend = $"{CommandGet},{Plow}{End}";
                }
                else if (command == BluetoothCommand.IsWinchInstalled)
                {
                    toSend = $"{CommandGet},{Winch}{End}";
                }
                else if (command == BluetoothCommand.GetVin)
                {
                    toSend = $"{CommandGet},{Vin}{End}";
                }

                if (toSend.Length > 0)
                {
                    // Created before the write, so a reply that arrives at once still finds a
                    // receipt to complete.
                    readReceipt = new TaskCompletionSource<TextProtocolMessage>();
                    var bytes = Encoding.UTF8.GetBytes(toSend);
                    await OutputStreamLoop(bytes);
                    // Schedules a background completion with null one second on, so the await below
                    // can end even when no reply line arrives.
                    FailAfterTimeout();
                    // Yields the message from the first reply line, which may be Unknown, or null
                    // if the timeout fires first.
                    response = await readReceipt.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                // The receipt is cleared while readSlim is still held, so this call cannot wipe
                // out the fresh receipt of the next GetValue.
                await Reset();
                if (isLocked)
                {
                    readSlim.Release();
                }
            }

            return response;
        }

        /// <summary>
        /// Runs under cancelSlim, so clearing the receipt cannot race FailAfterTimeout's check.
        /// </summary>
        async Task Reset()
        {
            var isLocked = false;
            try
            {
                isLocked = await cancelSlim.WaitAsync();
                readReceipt = null;
            }
            catch
            {

            }
            finally
            {
                if (isLocked)
                {
                    cancelSlim.Release();
                }
            }
        }

        void FailAfterTimeout()
        {
            // This query's own receipt is captured; the timer only completes the receipt if
            // readReceipt still points to that same object, so a late timer from an earlier query
            // cannot end a newer one.
            var receipt = readReceipt;
            threadHelper.InvokeOnBackgroundThread(async () => 
            {
                await Task.Delay(1000);
                var isLocked = false;
                try
                {
                    isLocked = await cancelSlim.WaitAsync();

                    if (readReceipt == receipt)
                    {
                        // TrySetResult has no effect if the read loop has already completed this
                        // receipt.
                        readReceipt.TrySetResult(null);
                    }
                }
                finally
                {
                    if (isLocked)
                    {
                        cancelSlim.Release();
                    }
                }
            }).Forget();
        }

        async Task OutputStreamLoop(byte[] bytesToSend)
        {
            try
            {
                // Nothing is written when disconnected or when there are no bytes. Write errors
                // are swallowed, so a query whose write fails ends only through the one-second
                // timeout, with null.
                if (connectionManager.IsConnected() && bytesToSend != null && bytesToSend.Length > 0)
                {
                    using (var output = connectionManager.GetOutputStream())
                    {
                        await output.WriteAsync(bytesToSend, 0, bytesToSend.Length).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                await Task.Delay(0);
            }
        }

        /// <summary>
        /// The loop runs while connected and until disposed. A read error waits one second and
        /// then retries.
        /// </summary>
        async Task InputStreamLoop()
        {
            while (connectionManager != null && !readCancellation.IsCancellationRequested && connectionManager.IsConnected())
            {
                using (var input = connectionManager.GetInputStream())
                {
                    var pending = string.Empty;
                    // This inner loop ends only on cancellation; read errors are caught below and
                    // the read is retried on the same stream.
                    while (!readCancellation.IsCancellationRequested)
                    {
                        try
                        {
                            byte[] buffer = new byte[1024];
                            // Passing the token lets Dispose interrupt a blocked read; the
                            // resulting exception lands in the catch below.
                            var bytes = await input.ReadAsync(buffer, 0, buffer.Length, readCancellation.Token).ConfigureAwait(false);
                            if (bytes > 0)
                            {
                                var data = new byte[bytes];
                                Array.Copy(buffer, data, bytes);

                                // Example: with pending empty and the chunk
                                // "STS,PLOW_MODE,1\r\nSTS,WI", lastEnd is 15. response becomes
                                // "STS,PLOW_MODE,1\r\n" and pending keeps "STS,WI" for the next
                                // read. A chunk with no CRLF goes entirely into pending.
                                var response = pending + Encoding.UTF8.GetString(data, 0, data.Length);
                                var lastEnd = response.LastIndexOf(End, StringComparison.Ordinal);
                                pending = lastEnd < 0 ? response : response.Substring(lastEnd + End.Length);
                                response = lastEnd < 0 ? string.Empty : response.Substring(0, lastEnd + End.Length);
                                // Empty entries are dropped, so a chunk with no complete line
                                // yields an empty list and publishes nothing.
                                var responses = ParseRawResponse(response);
                                foreach (var resp in responses)
                                {
                                    var message = BuildMessage(resp);
                                    // Lines that parse as Unknown are not published, but they can
                                    // still answer a pending query below.
                                    if (message.MsgType != MessageType.Unknown)
                                    {
                                        eventHub.Publish<TextProtocolMessage>(message);
                                    }
                                }

                                if (readReceipt != null && responses.Count > 0)
                                {
                                    // The pending query gets the first line of the chunk, even if
                                    // it parsed as Unknown. A chunk with no complete line leaves
                                    // the query pending.
                                    var message = BuildMessage(responses.First());
                                    // Has no effect if the timeout has already completed this
                                    // receipt with null.
                                    readReceipt.TrySetResult(message);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Dispose also reaches this path by cancelling the read; after the
                            // delay the loop condition sees the cancellation and exits.
                            await Task.Delay(1000);
                        }
                    }
                }

                await Task.Delay(500);
            }
        }

        List<string> ParseRawResponse(string rawResponse)
        {
            // Example: "A\r\nB\r\n" gives ["A", "B"].
            return rawResponse.Split(new[] { End }, StringSplitOptions.RemoveEmptyEntries).OfType<string>().ToList();
        }

        /// <summary>
        /// Matching uses substrings, checked in the order winch, plow, VIN. A line that matches
        /// none of them, or a winch or plow line with an unlisted value, keeps MsgType Unknown.
        /// Example: "STS,WINCH_STATE,WINCH_STOPPED" gives IsWinchInstalled true.
        /// </summary>
        TextProtocolMessage BuildMessage(string response)
        {
            var message = new TextProtocolMessage();
            message.MsgType = MessageType.Unknown;

            if (response != null && response.Contains($"{Status},{Winch}"))
            {
                if (response.Contains($",{WinchNotInstalled}"))
                {
                    message.IsWinchInstalled = false;
                    message.MsgType = MessageType.IsWinchInstalled;
                }
                else if (response.Contains(",WINCH_HOME") || response.Contains($",{WinchStopped}"))
                {
                    message.IsWinchInstalled = true;
                    message.MsgType = MessageType.IsWinchInstalled;
                }
            }
            else if (response != null && response.Contains($"{Status},{Plow}"))
            {
                // "STS,PLOW_MODE,0" gives false and "STS,PLOW_MODE,1" gives true; any other value
                // stays Unknown.
                if (response.Contains($"{Status},{Plow},0"))
                {
                    message.IsInPlowMode = false;
                    message.MsgType = MessageType.IsInPlowMode;
                }
                else if (response.Contains($"{Status},{Plow},1"))
                {
                    message.IsInPlowMode = true;
                    message.MsgType = MessageType.IsInPlowMode;
                }
            }
            else if (response != null && response.Contains($"{Status},{Vin}"))
            {
                // Assumes the line starts with "STS,VIN," (8 characters) followed by 17 more. A
                // shorter line throws inside the read loop's try block, which drops the rest of
                // that chunk.
                var vin = response.Substring(8, 17);
                message.Response = vin;
                message.MsgType = MessageType.Vin;
            }

            return message;
        }
    }
}
