/*
 * Debug page that shows the Bluetooth proxy connection state and a rolling list of the latest IVI
 * messages. The connect command toggles the link, disconnecting when connected and otherwise
 * seeking a device. Each message published on the event hub is handled on the UI thread, which
 * refreshes the computed connection flag and appends a line to a list capped at three entries.
 */
using System;
using System.Collections.ObjectModel;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.Messages;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class IviDebugPageModel : PageModelBase
    {
        private IProxyConnectionManager proxyConnectionManager;
        private IEventHub eventHub;

        public IviDebugPageModel(
            IProxyConnectionManager proxyConnectionManager,
            IEventHub eventHub)
        {
            this.proxyConnectionManager = proxyConnectionManager;
            this.eventHub = eventHub;

            this.ConnectCommand = new CommandEx(() =>
            {
                // The state is read at the moment of the tap, so the command toggles whatever the
                // current link state is.
                if (this.proxyConnectionManager.IsConnected())
                {
                    this.proxyConnectionManager.Disconnect();
                }
                else
                {
                    this.proxyConnectionManager.SeekForDeviceAndConnect();
                }
            });

            this.eventHub.SubscribeOnUiThread<IVIBluetoothMessage>(x =>
            {
                // IsConnected has no backing field or notification of its own, so each incoming
                // message is the cue for bindings to re-read it.
                this.RaisePropertyChanged("IsConnected");

                // Keeps at most three lines: with three present, the oldest at index 0 is dropped
                // before the new one is appended.
                if (this.Messages.Count >= 3)
                {
                    this.Messages.RemoveAt(0);
                }

                this.Messages.Add($"{x.EventType} {x.Name}");

                this.RaisePropertyChanged("Messages");
            });
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the list exists before the
        /// subscription handler can touch it.
        /// </summary>
        private ObservableCollection<string> messages = new ObservableCollection<String>();
        public ObservableCollection<string> Messages
        {
            get { return this.messages; }
            set
            {
                if (Equals(this.Messages, value))
                {
                    return;
                }

                this.messages = value;
                this.RaisePropertyChanged(nameof(this.Messages));
            }
        }

        public bool IsConnected => this.proxyConnectionManager.IsConnected();

        private CommandEx connectCommand;
        public CommandEx ConnectCommand
        {
            get { return this.connectCommand; }
            private set
            {
                if (Equals(this.connectCommand, value))
                {
                    return;
                }

                this.connectCommand = value;
                this.RaisePropertyChanged(nameof(this.ConnectCommand));
            }
        }
    }
}
