/*
 * Drives a winch from press-and-hold buttons while tracking Bluetooth connection state and plow
 * mode. The constructor starts background work, without awaiting it, that builds the button
 * commands and asks the winch controller for plow mode. OnNavigatedTo builds the commands again if
 * they are still null, shows a one-time warning and subscribes to event hub messages. Each pressed
 * command loops, sending an in or out command every delay milliseconds until its released command
 * clears a flag shared through the closures of InitCommands; the released command then sends stop.
 * Leaving the page or a Bluetooth disconnect clears the commands, a reconnect rebuilds them, and
 * leaving also drops both subscriptions.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Bluetooth;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class WinchControlPageModel : PageModelBase
    {
        /// <summary>
        /// This is the number of milliseconds waited between repeated winch commands while a button
        /// is held. With 100 the loop sends about ten commands per second, plus the time each send
        /// takes.
        /// </summary>
        private int delay = 100;

        private IConfigurationService configService;

        private IWinchCommunicationController winchController;

        private IUserDialogs dialogService;

        /// <summary>
        /// The field starts as true, so the page reads as connected until a disconnect event or a
        /// winch-not-installed message says otherwise.
        /// </summary>
        private bool isConnected = true;

        private IEventHub eventHub;

        private IThreadInvocationHelper threadHelper;

        /// <summary>
        /// These are subscription tokens, where null means not subscribed. SubscribeToMessages and
        /// HandleConnect use them to avoid subscribing twice, and UnsubscribeFromMessages uses them
        /// to skip anything that was never subscribed.
        /// </summary>
        private object iviSubToken, textSubToken;

        private bool isPlowMode;

        /// <summary>
        /// This is set from the view, and the in loop also checks it, so clearing it stops the
        /// winch-in commands just as the released command does.
        /// </summary>
        private bool inButtonPressed;

        private bool outButtonPressed;

        private CommandEx inButtonPressedCommand;

        private CommandEx outButtonPressedCommand;

        private CommandEx inButtonReleasedCommand;

        private CommandEx outButtonReleasedCommand;

        private CommandEx freezeUIButtonCommand;

        public WinchControlPageModel(
            IConfigurationService configService,
            IWinchCommunicationController winchCommunicationController,
            IUserDialogs dialogService,
            IEventHub eventHub,
            IThreadInvocationHelper threadHelper)
        {
            this.configService = configService;
            this.winchController = winchCommunicationController;
            this.dialogService = dialogService;
            this.eventHub = eventHub;
            this.threadHelper = threadHelper;
            // Neither startup job is awaited, so they may finish in any order relative to each
            // other and to OnNavigatedTo, which is why OnNavigatedTo checks for null commands.
            TaskExtensions
                .Forget(
                    threadHelper.InvokeOnBackgroundThread(async () =>
                    {
                        await this.InitCommands();
                    })
                );
            TaskExtensions.Forget(
                threadHelper.InvokeOnBackgroundThread(
                    async () =>
                    {
                        var plowModeResponse = await this.winchController.IsInPlowMode();

                        // The assignment raises the IsPlowMode change notification from within the
                        // background job, and the assigned value is also what the lambda returns.
                        return IsPlowMode = plowModeResponse;
                    }));
        }

        /// <summary>
        /// The property is expression-bodied, so each read builds a new command instead of
        /// returning a cached one.
        /// </summary>
        public CommandEx BackCommand => new CommandEx(async () =>
        {
            await this.GoBack(false);
        });

        public bool IsBluetoothConnected
        {
            get => isConnected;
            private set
            {
                var @this = this;
                if (this.isConnected == value)
                {
                    return;
                }

                isConnected = value;
                @this.RaisePropertyChanged("IsBluetoothConnected");
            }
        }

        public bool IsPlowMode
        {
            get => isPlowMode;
            private set
            {
                var pageModelBase = this;
                if (isPlowMode == value)
                {
                    return;
                }

                isPlowMode = value;
                pageModelBase.RaisePropertyChanged("IsPlowMode");
            }
        }

        public bool InButtonPressed
        {
            get => inButtonPressed;
            set
            {
                var pageModelBase = this;
                if (inButtonPressed == value)
                {
                    return;
                }

                inButtonPressed = value;
                pageModelBase.RaisePropertyChanged("InButtonPressed");
            }
        }

        public bool OutButtonPressed
        {
            get => outButtonPressed;
            set
            {
                var pageModelBase = this;
                if (outButtonPressed == value)
                {
                    return;
                }

                outButtonPressed = value;
                pageModelBase.RaisePropertyChanged("OutButtonPressed");
            }
        }

        /// <summary>
        /// The command properties have private setters that raise change notifications, so
        /// rebuilding or clearing the commands updates the bound buttons.
        /// </summary>
        public CommandEx InButtonPressedCommand
        {
            get => inButtonPressedCommand;
            private set
            {
                var pageModelBase = this;
                if (
                    Equals(inButtonPressedCommand, value)
                )
                {
                    return;
                }
                inButtonPressedCommand = value;
                pageModelBase.RaisePropertyChanged(nameof(InButtonPressedCommand));
            }
        }

        public CommandEx OutButtonPressedCommand
        {
            get => outButtonPressedCommand;
            private set
            {
                var pageModelBase = this;
                if (
                    Equals(outButtonPressedCommand, value)
                )
                {
                    return;
                }
                outButtonPressedCommand = value;
                pageModelBase.RaisePropertyChanged(nameof(OutButtonPressedCommand));
            }
        }

        public CommandEx InButtonReleasedCommand
        {
            get => inButtonReleasedCommand;
            private set
            {
                var pageModelBase = this;
                if (
                    Equals(inButtonReleasedCommand, value)
                )
                {
                    return;
                }
                inButtonReleasedCommand = value;
                pageModelBase.RaisePropertyChanged(nameof(InButtonReleasedCommand));
            }
        }

        public CommandEx OutButtonReleasedCommand
        {
            get => outButtonReleasedCommand;
            private set
            {
                var pageModelBase = this;
                if (
                    Equals(outButtonReleasedCommand, value)
                )
                {
                    return;
                }
                outButtonReleasedCommand = value;
                pageModelBase.RaisePropertyChanged(nameof(OutButtonReleasedCommand));
            }
        }

        public CommandEx FreezeUIButtonCommand
        {
            get => freezeUIButtonCommand;
            private set
            {
                var pageModelBase = this;

                if (
                    Equals(freezeUIButtonCommand, value)
                )
                {
                    return;
                }
                freezeUIButtonCommand = value;
                pageModelBase.RaisePropertyChanged(nameof(FreezeUIButtonCommand));
            }
        }

        /// <inheritdoc />
        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            await base.OnNavigatedTo(navEventArgs);

            // InButtonPressedCommand stands for all four button commands, which InitCommands sets
            // together and SelfDestruct clears together. Null means either startup hasn't finished
            // yet or an earlier exit cleared the commands.
            if (this.InButtonPressedCommand == null)
            {
                await this.InitCommands();
            }

            if (!this.configService.CurrentConfiguration.HasSeenWinchControlWarning)
            {
                // The delay is put in just to give time for previous screen to pop
                await Task.Delay(500);
                await dialogService.AlertAsync(StringResources.WinchControlPageModelWarningPopupMessage, StringResources.WinchControlPageModelWarningPopupTitle);
                // The flag is recorded only after the alert is dismissed, so the warning appears
                // once per configuration instead of on every visit.
                this.configService.ApplyChanges(c => c.HasSeenWinchControlWarning = true);
            }

            this.SubscribeToMessages();
        }

        /// <inheritdoc />
        protected override async Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            // The commands are cleared before unsubscribing, so a running out loop sees its
            // command replaced and stops.
            await this.SelfDestruct();
            this.UnsubscribeFromMessages();
        }

        /// <summary>
        /// Clears the four button commands but leaves FreezeUIButtonCommand in place. The out loop
        /// ends once its command is no longer the current one, while the in loop depends only on
        /// its flags.
        /// </summary>
        protected async Task SelfDestruct()
        {
            await Task.Delay(0);
            this.InButtonPressedCommand = null;
            this.OutButtonPressedCommand = null;
            this.InButtonReleasedCommand = null;
            this.OutButtonReleasedCommand = null;

        }

        /// <summary>
        /// Blocks the calling thread for twenty seconds by waiting synchronously on a delay.
        /// </summary>
        private void CauseUiThreadToHang()
        {
            Task.Delay(TimeSpan.FromSeconds(20.0)).Wait();
        }

        /// <summary>
        /// Marks the page as disconnected and clears the button commands, so the buttons have no
        /// commands while the link is down.
        /// </summary>
        private async Task HandleDisconnect()
        {
            IsBluetoothConnected = false;
            await this.SelfDestruct();
        }

        private async Task HandleConnect()
        {
            // The text subscription is added only if it doesn't already exist, since a connect
            // event can arrive while a subscription is still active.
            if (this.textSubToken == null)
            {
                this.textSubToken = this.eventHub.SubscribeOnUiThread<TextProtocolMessage>(
                        async msg => { await ControlMessage(msg); });
            }
            // The commands are rebuilt before the connected flag is raised, so they exist by the
            // time the page shows as connected.
            await this.InitCommands();
            IsBluetoothConnected = true;
        }

        /// <summary>
        /// Only IsWinchInstalled and IsInPlowMode messages change state, and every other type is
        /// ignored. For example, an IsWinchInstalled message reporting false sets
        /// IsBluetoothConnected to false even though the Bluetooth link itself hasn't dropped.
        /// </summary>
        private async Task ControlMessage(TextProtocolMessage msg)
        {

            await Task.Delay(0);

            if (msg == null)
            {
                return;
            }

            if (msg.MsgType == MessageType.IsWinchInstalled && !msg.IsWinchInstalled)
            {
                IsBluetoothConnected = false;
            }
            else if (msg.MsgType == MessageType.IsWinchInstalled && msg.IsWinchInstalled)
            {
                IsBluetoothConnected = true;
            }

            if (msg.MsgType == MessageType.IsInPlowMode && msg.IsInPlowMode)
            {
                IsPlowMode = true;
            }
            else if ((msg.MsgType == MessageType.IsInPlowMode && !msg.IsInPlowMode))
            {
                IsPlowMode = false;
            }
        }

        /// <summary>
        /// Each call creates fresh press flags that only that call's closures capture, so a
        /// released command stops only the pressed command built in the same call.
        /// </summary>
        private async Task InitCommands()
        {
            bool inButtonIsPressed = false;
            bool outButtonIsPressed = false;
            await Task.Delay(0);

            // Waits five seconds, then blocks whichever thread runs the continuation for twenty
            // seconds through CauseUiThreadToHang.
            FreezeUIButtonCommand = new CommandEx(async () =>
            {
                await Task.Delay(5000);

                this.CauseUiThreadToHang();
            });

            InButtonPressedCommand = new CommandEx(async () =>
            {
                await Task.Delay(0);

                // The loop ends when the released command clears the local flag or the view sets
                // InButtonPressed to false, whichever happens first.
                await threadHelper.InvokeOnMainThreadAsync(async () =>
                {
                    inButtonIsPressed = true;

                    while (inButtonIsPressed && InButtonPressed)
                    {
                        await this.winchController.SendWinchInCommand().ConfigureAwait(false);
                        await Task.Delay(delay);
                    }
                });
            });

            InButtonReleasedCommand = new CommandEx(async () =>
            {
                // Clearing the flag ends the in loop at its next check, after any send or wait
                // already in progress.
                inButtonIsPressed = false;
                await this.winchController.SendWinchStopCommand().ConfigureAwait(false);
            });

            // The variable is declared before it is assigned so that the lambda can compare the
            // live OutButtonPressedCommand against its own command.
            CommandEx outPressedCommand = null;
            outPressedCommand = new CommandEx(async () =>
            {
                outButtonIsPressed = true;
                // The loop ends when OutButtonReleasedCommand clears the local flag or when this
                // command is cleared or replaced.
                while (outButtonIsPressed && ReferenceEquals(OutButtonPressedCommand, outPressedCommand))
                {
                    await this.winchController.SendWinchOutCommand();
                    await Task.Delay(delay);
                }
            });
            OutButtonPressedCommand = outPressedCommand;

            // Clearing the flag ends the out loop at its next check, after any send or wait
            // already in progress.
            OutButtonReleasedCommand = new CommandEx(async () =>
            {
                outButtonIsPressed = false;
                await this.winchController.SendWinchStopCommand();
            });
        }

        /// <summary>
        /// This runs on each navigation to the page, and the null checks keep repeat visits from
        /// adding duplicate handlers.
        /// </summary>
        private void SubscribeToMessages()
        {
            if (this.textSubToken == null)
            {
                this.textSubToken = this.eventHub.SubscribeOnUiThread<TextProtocolMessage>(
                async msg => { await ControlMessage(msg); });
            }
            if (this.iviSubToken == null)
            {
                this.iviSubToken = this.eventHub.SubscribeOnUiThread<IVIBluetoothMessage>(async msg =>
                {
                    if (msg.EventType == BluetoothEventType.Disconnect)
                    {
                        await HandleDisconnect();
                    }
                    else if (msg.EventType == BluetoothEventType.Connect)
                    {
                        await HandleConnect();

                    }
                });
            }
        }
        /// <summary>
        /// The tokens are reset to null so that the next visit subscribes again.
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            if (this.textSubToken != null)
            {
                this.eventHub.Unsubscribe<TextProtocolMessage>(this.textSubToken);
                this.textSubToken = null;
            }
            if (this.iviSubToken != null)
            {
                this.eventHub.Unsubscribe<IVIBluetoothMessage>(this.iviSubToken);
                this.iviSubToken = null;
            }
        }
    }
}
