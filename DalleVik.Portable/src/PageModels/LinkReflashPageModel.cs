/*
 * Exposes a Bluetooth link reflash screen by passing every property and action through to a
 * LinkReflashManager. The manager's property change events are raised again under the same names,
 * so bindings to this page model refresh whenever the manager's state changes. On arrival the page
 * asks the manager to check for an update unless one is already flagged. The Reflash command
 * starts the reflash, and leaving the page clears the completion flag.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.BluetoothLink;

namespace DalleVik.Portable.PageModels
{
    public class LinkReflashPageModel : PageModelBase
    {
        private LinkReflashManager linkReflashManager;

        public LinkReflashPageModel(LinkReflashManager linkReflashManager)
        {
            this.linkReflashManager = linkReflashManager;
            // The handler passes the name on unchanged, so each page model property must keep the
            // same name as the manager property it wraps, or its binding will not refresh.
            this.linkReflashManager.PropertyChanged +=
                (sender, e) =>
                    {
                        this.RaisePropertyChanged(e.PropertyName);
                    };
        }

        public bool IsUpdateAvailable
        {
            get
            {
                return this.linkReflashManager.IsUpdateAvailable;
            }
        }

        public bool NoUpdateAvailable
        {
            get
            {
                return this.linkReflashManager.NoUpdateAvailable;
            }
        }

        public bool IsCheckingForUpdate
        {
            get
            {
                return this.linkReflashManager.IsCheckingForUpdate;
            }
        }

        public double ReflashPercentComplete
        {
            get
            {
                return this.linkReflashManager.ReflashPercentComplete;
            }
        }

        public bool IsConnecting
        {
            get { return this.linkReflashManager.IsConnecting; }
        }

        public bool IsUpdating
        {
            get { return this.linkReflashManager.IsUpdating; }
        }

        public bool IsDisconnecting
        {
            get { return this.linkReflashManager.IsDisconnecting; }
        }

        public bool IsReflashSuccess
        {
            get { return this.linkReflashManager.IsReflashSuccess; }
        }

        public bool IsReflashComplete
        {
            get { return this.linkReflashManager.IsReflashComplete; }
        }

        public string FileSize
        {
            get { return this.linkReflashManager.FileSize; }
        }

        public bool CanReflash
        {
            get
            {
                return this.linkReflashManager.CanReflash;
            }
        }

        public bool IsReflashing
        {
            get { return this.linkReflashManager.IsReflashing; }
        }

        public bool DisplayReflashMessage
        {
            get { return this.linkReflashManager.DisplayReflashMessage; }
        }

        public string ReflashSuccessMessage
        {
            get
            {
                return this.linkReflashManager.ReflashSuccessMessage;
            }
        }

        public CommandEx Reflash
        {
            get
            {
                // A new CommandEx is built on every read of this property; it only awaits the
                // manager's ReflashLink, and progress reaches the view through the forwarded
                // property events.
                return new CommandEx(
                    async () =>
                    {
                        await this.linkReflashManager.ReflashLink();
                    });
            }
        }

        public CommandEx CancelCommand
        {
            get
            {
                return new CommandEx(async () =>
                {
                    await this.GoBack();
                });
            }
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            await base.OnNavigatedTo(navEventArgs);

            // When an update is already flagged, the check is skipped on a later visit; when none
            // is flagged, for example after an earlier check found nothing, the check runs again.
            if (!this.linkReflashManager.IsUpdateAvailable)
            {
                await this.linkReflashManager.CheckUpdateAvailability();
            }
        }

        protected override async Task OnNavigatingFrom(PageModelNavigationMode navMode)
        {
            // Set the Complete Flag to False when leaving
            // Needed when they leave and come back
            if (this.linkReflashManager.IsReflashComplete)
            {
                this.linkReflashManager.IsReflashComplete = false;
            }

            // Awaiting a zero delay gives this async override something to await and finishes at
            // once.
            await Task.Delay(0);
        }
    }
}
