using System;
using System.IO;
using System.IO.Pipelines;
using System.Text;
using System.Threading.Tasks;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using Xunit;

namespace DalleVik.Tests.Portable.Services
{
    public class WinchControlTests
    {
        /// <summary>A winch's text protocol link: what the app writes is kept; nothing comes back.</summary>
        class WinchLink : ITextProtocolConnectionManager
        {
            public readonly MemoryStream Written = new MemoryStream();
            public bool Connected;
            public event EventHandler<bool> IsConnectedChanged;

            public void Connect(bool connected) => IsConnectedChanged?.Invoke(this, Connected = connected);
            public bool IsConnected() => Connected;
            public Stream GetOutputStream() => new Tee(Written);
            public Stream GetInputStream() => new Pipe().Reader.AsStream();
            public bool IsDataAvailableOnInputStream() => false;
            public Task SeekForDeviceAndConnect() => Task.CompletedTask;
            public void SetName(BluetoothConnectionName name) { }
            public void SetServiceID(string id) { }
            public void Disconnect() { }
        }

        /// <summary>Writes into the link's record; the app disposes the stream after each write.</summary>
        class Tee : MemoryStream
        {
            readonly MemoryStream record;
            public Tee(MemoryStream record) => this.record = record;
            public override void Write(byte[] buffer, int offset, int count) => record.Write(buffer, offset, count);
        }

        [Fact]
        public async Task WinchCommandsGoToTheWinchWhileItIsConnected()
        {
            var link = new WinchLink { Connected = true };
            var winch = new WinchCommunicationController(link, new EventHub(new Prism.Events.EventAggregator()), new ThreadInvocationHelper());

            await winch.SendWinchInCommand();
            link.Connect(false);
            await winch.SendWinchOutCommand();
            link.Connect(true);
            await winch.SendWinchStopCommand();

            Assert.Equal("CMD,WINCH_IN\r\nCMD,WINCH_STOP\r\n", Encoding.UTF8.GetString(link.Written.ToArray()));
        }
    }
}
