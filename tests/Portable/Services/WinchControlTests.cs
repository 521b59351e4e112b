/*
 * Drives the winch controller over a test text protocol link that records every byte written and
 * can answer queries through an in-memory pipe. One test toggles the link's connection between
 * commands and checks that only commands issued while connected reach the record; the other checks
 * that a reply to a query lets the controller report the winch as installed.
 */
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
        /// <summary>A winch's text protocol link: what the app writes is kept; a query written gets Reply (if set) back 100 ms later.</summary>
        class WinchLink : ITextProtocolConnectionManager
        {
            public readonly MemoryStream Written = new MemoryStream();
            public bool Connected;
            public string Reply;
            Pipe input = new Pipe();
            public event EventHandler<bool> IsConnectedChanged;

            public void Connect(bool connected)
            {
                // A fresh pipe on every connection change means a reply queued for an earlier
                // connection cannot be read after it.
                input = new Pipe();
                // Connected is set before the event fires, so handlers that call IsConnected
                // already see the new state.
                IsConnectedChanged?.Invoke(this, Connected = connected);
            }

            public bool IsConnected() => Connected;
            public Stream GetOutputStream() => new Tee(Written, this);
            public Stream GetInputStream() => input.Reader.AsStream();

            public void Wrote(string line)
            {
                // The writer is captured now, so a delayed reply goes into the pipe current at
                // write time even if Connect swaps the pipe meanwhile.
                var to = input.Writer;
                // Only lines starting with CMD,GET, get an answer, 100 ms later; plain commands
                // get none.
                if (Reply != null && line.StartsWith("CMD,GET,"))
                    Task.Delay(100).ContinueWith(_ => to.WriteAsync(Encoding.UTF8.GetBytes(Reply)).AsTask());
            }

            public bool IsDataAvailableOnInputStream() => false;
            public Task SeekForDeviceAndConnect() => Task.CompletedTask;
            public void SetName(BluetoothConnectionName name) { }
            public void SetServiceID(string id) { }
            public void Disconnect() { }
        }

        /// <summary>Writes into the link's record and tells the link; the app disposes the stream after each write.</summary>
        class Tee : MemoryStream
        {
            readonly MemoryStream record;
            readonly WinchLink link;
            public Tee(MemoryStream record, WinchLink link) => (this.record, this.link) = (record, link);

            public override void Write(byte[] buffer, int offset, int count)
            {
                record.Write(buffer, offset, count);
                link.Wrote(Encoding.UTF8.GetString(buffer, offset, count));
            }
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

            // The out command, sent while disconnected, is absent; each command written ends in CR
            // LF.
            Assert.Equal("CMD,WINCH_IN\r\nCMD,WINCH_STOP\r\n", Encoding.UTF8.GetString(link.Written.ToArray()));
        }

        [Fact]
        public async Task AConnectedWinchsAnswerToAQueryReachesTheController()
        {
            var link = new WinchLink { Connected = true, Reply = "STS,WINCH_STATE,WINCH_HOME\r\n" };
            var winch = new WinchCommunicationController(link, new EventHub(new Prism.Events.EventAggregator()), new ThreadInvocationHelper());
            Assert.True(await winch.IsWinchInstalled());
        }
    }
}
