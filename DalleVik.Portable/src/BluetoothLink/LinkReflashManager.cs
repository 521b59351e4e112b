/*
 * Holds the reflash screen's state as bindable flags, plus values derived from those flags and
 * from the link's live connection. CheckUpdateAvailability raises IsCheckingForUpdate while it may
 * log the module version, then clears both the update-available and checking flags. Each private
 * flag change goes through Set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Splat;

namespace DalleVik.Portable.BluetoothLink
{
    /// <summary>
    /// The state of a firmware update of the link module, shown by LinkReflashPage. An update is offered only when a firmware
    /// image for the module is known; the app ships none, so a check ends with "no update available".
    /// </summary>
    public class LinkReflashManager : INotifyPropertyChanged, IEnableLogger
    {
        readonly ILinkDataHandler linkDataHandler;
        bool isCheckingForUpdate, isUpdateAvailable, isReflashing, isReflashComplete, isReflashSuccess;

        public LinkReflashManager(ILinkDataHandler linkDataHandler)
        {
            this.linkDataHandler = linkDataHandler;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsCheckingForUpdate { get => isCheckingForUpdate; private set => Set(ref isCheckingForUpdate, value); }
        public bool IsUpdateAvailable { get => isUpdateAvailable; private set => Set(ref isUpdateAvailable, value); }
        public bool NoUpdateAvailable => !IsCheckingForUpdate && !IsUpdateAvailable;
        public bool IsReflashing { get => isReflashing; private set => Set(ref isReflashing, value); }
        public bool IsReflashComplete { get => isReflashComplete; set => Set(ref isReflashComplete, value); }
        public bool IsReflashSuccess { get => isReflashSuccess; private set => Set(ref isReflashSuccess, value); }
        /// <summary>
        /// Read live from the link handler. Set raises no change for these two, so a binding sees a
        /// new value only when it re-reads them.
        /// </summary>
        public bool IsConnecting => IsReflashing && !linkDataHandler.IsConnected;
        public bool IsUpdating => IsReflashing && linkDataHandler.IsConnected;
        public bool IsDisconnecting => false;
        /// <summary>
        /// Set raises this after every flag change, so a bound button follows IsUpdateAvailable and
        /// IsReflashing.
        /// </summary>
        public bool CanReflash => IsUpdateAvailable && !IsReflashing && linkDataHandler.IsConnected;
        public bool DisplayReflashMessage => IsReflashComplete;
        public string ReflashSuccessMessage => IsReflashSuccess ? "LinkReflashSuccess" : "LinkReflashFailed";
        public string FileSize => string.Empty;
        public double ReflashPercentComplete => linkDataHandler.ReflashPercentComplete;

        /// <summary>
        /// Reads the module's version (when connected) and looks for a newer image.
        /// </summary>
        public async Task CheckUpdateAvailability()
        {
            IsCheckingForUpdate = true;
            // Talks to the link only when connected. A failing RequestVersion reaches the caller
            // before the flags below are reset.
            if (linkDataHandler.IsConnected)
                this.Log().Info("Link firmware version {0}", await linkDataHandler.RequestVersion());
            // IsUpdateAvailable is cleared before IsCheckingForUpdate, so NoUpdateAvailable
            // becomes true only on the second notification.
            IsUpdateAvailable = false;
            IsCheckingForUpdate = false;
        }

        public Task ReflashLink()
        {
            // IsUpdateAvailable is only ever set to false here, so CanReflash stays false and this
            // marks the run complete. IsReflashSuccess stays false, so the message is
            // "LinkReflashFailed".
            if (!CanReflash)
                IsReflashComplete = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Notifies even when the value is unchanged, and also raises NoUpdateAvailable and
        /// CanReflash, which depend on the flags.
        /// </summary>
        void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NoUpdateAvailable)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanReflash)));
        }
    }
}
