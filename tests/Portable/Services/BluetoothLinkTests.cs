using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        /// <summary>The app's thread helper, keeping the background work it starts.</summary>
        class Threads : ThreadInvocationHelper, IThreadInvocationHelper
        {
            public readonly List<Task> Started = new List<Task>();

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
            await Task.Delay(200);

            proxy.Disconnect();

            Assert.Equal(3, threads.Started.Count);
            await Task.WhenAll(threads.Started).WaitAsync(TimeSpan.FromSeconds(5));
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
