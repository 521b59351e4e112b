/*
 * Holds the bindable state of one offline map pack: name, code, file size, download progress,
 * status and a pending flag. Each notifying setter returns early when the value is unchanged, so
 * listeners hear only real changes, and otherwise raises PropertyChanged with the property's name.
 * Id, SnapshotPath and Tiles are plain auto-properties and raise nothing when set.
 */
using System;
using System.ComponentModel;

namespace DalleVik.Portable.Models
{
    public class OfflineMap : INotifyPropertyChanged
    {
        private string code;
        private double downloadProgress;
        private string fileSize;
        private string name;
        private OfflineMapDownloadStatus status;

        public string Code
        {
            get { return code; }
            set
            {
                // The comparison is ordinal, so a change only in letter case still counts as a
                // change and notifies.
                if (String.Equals(code, value, StringComparison.Ordinal))
                    return;
                code = value;
                OnPropertyChanged("Code");
            }
        }

        public double DownloadProgress
        {
            get { return downloadProgress; }
            set
            {
                // The comparison is exact, so any difference, such as 0.5 becoming 0.5001, raises
                // an event.
                if (downloadProgress == value)
                    return;
                downloadProgress = value;
                OnPropertyChanged("DownloadProgress");
            }
        }

        public String FileSize
        {
            get { return fileSize; }
            set
            {
                if (String.Equals(fileSize, value, StringComparison.Ordinal))
                    return;
                fileSize = value;
                OnPropertyChanged("FileSize");
            }
        }

        /// <summary>
        /// This has no field of its own; the Status setter raises its notification.
        /// </summary>
        public bool IsDownloading
        {
            get { return Status == OfflineMapDownloadStatus.Downloading; }
        }

        public String Name
        {
            get { return name; }
            set
            {
                if (String.Equals(name, value, StringComparison.Ordinal))
                    return;
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public OfflineMapDownloadStatus Status
        {
            get { return status; }
            set
            {
                if (status == value)
                    return;
                status = value;
                // IsDownloading is announced together with Status because its getter reads Status;
                // without this line, views bound to it would not refresh.
                OnPropertyChanged("IsDownloading");
                OnPropertyChanged("Status");
            }
        }

        /// <summary>The id kept in the map pack's info.</summary>
        public string Id { get; set; }

        public string SnapshotPath { get; set; }

        /// <summary>Tiles the map pack holds; they count against the tile limit of all packs.</summary>
        public long Tiles { get; set; }

        private bool isPending;

        /// <summary>Waiting for a connection that allows the download.</summary>
        public bool IsPending
        {
            get { return isPending; }
            set
            {
                if (isPending == value)
                    return;
                isPending = value;
                OnPropertyChanged("IsPending");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means that a handler removed on another thread between
            // the null check and the call cannot cause a null dereference.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
