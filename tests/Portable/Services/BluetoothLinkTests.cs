/*
 * Checks the Bluetooth network proxy against scripted proxy links and a thread helper that records
 * every background task it starts. Each test connects the proxy, lets its background loops run
 * against a link, then disconnects and inspects either the recorded tasks or the responses the
 * link received. The tests expect three loops per Connect, expect those loops to end after
 * Disconnect, and expect a failed response write to leave the proxy serving later requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Extensions;
using Xunit;

namespace DalleVik.Tests.Portable.Services
{
    public class BluetoothLinkTests
    {
        /// <summary>A proxy link that is up and idle: no request comes in.</summary>
        class ProxyLink : IProxyConnectionManager
        {
            public Task SeekForDeviceAndConnect() => Task.CompletedTask;
            public void Disconnect() { }
            public Stream GetInputStream() => new MemoryStream();
            public Stream GetOutputStream() => new MemoryStream();
            public bool IsConnected() => true;
            public bool IsDataAvailableOnInputStream() => false;
        }

        /// <summary>A proxy link that brings two requests, one per read, and cannot send the first one's response.</summary>
        class FailingFirstResponseLink : IProxyConnectionManager
        {
            public readonly List<string> Sent = new List<string>();
            /// <summary>
            /// Each GetInputStream call dequeues one request: the first read sees the first
            /// request, the second read the second, and any later read an empty stream.
            /// </summary>
            readonly Queue<string> requests = new Queue<string>(new[] { "GET /a HTTP/1.1\r\nCorrelation-Id: first\r\n\r\n", "GET /b HTTP/1.1\r\nCorrelation-Id: second\r\n\r\n" });
            MemoryStream input;
            public Task SeekForDeviceAndConnect() => Task.CompletedTask;
            public void Disconnect() { }
            public Stream GetInputStream() => input = new MemoryStream(Encoding.ASCII.GetBytes(requests.Count > 0 ? requests.Dequeue() : ""));
            public Stream GetOutputStream() => new Output(Sent);
            public bool IsConnected() => true;
            /// <summary>
            /// Reads the stream handed out by the latest GetInputStream call, so GetInputStream
            /// must be called first; that stream has data until it is read to its end.
            /// </summary>
            public bool IsDataAvailableOnInputStream() => input.Position < input.Length;

            class Output : MemoryStream
            {
                readonly List<string> sent;
                public Output(List<string> sent) => this.sent = sent;
                public override void Write(byte[] buffer, int offset, int count)
                {
                    var response = Encoding.ASCII.GetString(buffer, offset, count);
                    // Only the response to the first request carries its correlation id, so only
                    // that write throws; the lock guards the list because writes come from the
                    // proxy's background loops.
                    if (response.Contains("first")) throw new IOException("write failed");
                    lock (sent) sent.Add(response);
                }
            }
        }

        /// <summary>The app's thread helper, keeping the background work it starts.</summary>
        class Threads : ThreadInvocationHelper, IThreadInvocationHelper
        {
            public readonly List<Task> Started = new List<Task>();

            /// <summary>
            /// Threads re-declares the interface, so this explicit implementation replaces the base
            /// class's for calls made through IThreadInvocationHelper, and each such task is
            /// recorded.
            /// </summary>
            Task IThreadInvocationHelper.InvokeOnBackgroundThread(Func<Task> action, CancellationToken cancellationToken)
            {
                var task = Task.Run(action, cancellationToken);
                lock (Started) Started.Add(task);
                return task;
            }
        }

        [Fact]
        public async Task DisconnectingTheProxyEndsItsLoops()
        {
            var threads = new Threads();
            var proxy = new BluetoothNetworkProxy(new ProxyLink(), threads);
            await proxy.Connect();
            // Gives the loops time to start before they are told to stop.
            await Task.Delay(200);

            proxy.Disconnect();

            Assert.Equal(3, threads.Started.Count);
            // WaitAsync throws a TimeoutException if any loop is still running after five seconds.
            await Task.WhenAll(threads.Started).WaitAsync(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public async Task AResponseThatCannotBeSentIsDroppedAndTheNextOneGoesOut()
        {
            var link = new FailingFirstResponseLink();
            var proxy = new BluetoothNetworkProxy(link, new Threads());
            await proxy.Connect();

            try
            {
                // Polls for up to ten seconds (100 tries of 100 ms) until a response has been
                // sent.
                for (int i = 0; i < 100 && link.Sent.Count == 0; i++) await Task.Delay(100);
                // Exactly one response went out, the second; the failed write for the first must
                // not stop the loop that sends later ones.
                Assert.Contains("Correlation-Id: second", Assert.Single(link.Sent));
            }
            finally
            {
                proxy.Disconnect();
            }
        }

        [Fact]
        public async Task ConnectingTheProxyAgainLeavesOnlyTheNewLoopsRunning()
        {
            var threads = new Threads();
            var proxy = new BluetoothNetworkProxy(new ProxyLink(), threads);
            await proxy.Connect();
            await Task.Delay(200);

            proxy.Disconnect();
            await proxy.Connect();

            try
            {
                // Two connects give three loops each; the first three tasks belong to the first
                // connection and must end, while the three newer ones are still running.
                Assert.Equal(6, threads.Started.Count);
                await Task.WhenAll(threads.Started.Take(3)).WaitAsync(TimeSpan.FromSeconds(5));
                Assert.DoesNotContain(threads.Started.Skip(3), loop => loop.IsCompleted);
            }
            finally
            {
                proxy.Disconnect();
            }
        }
    }
}
