/*
 * Base class for a Bluetooth LE peripheral whose ID, name, connection state and services are
 * change-notifying properties. Subclasses set ID, Name and Services and implement service
 * discovery, while Adapter writes State as connections change. Every setter returns early on an
 * unchanged value, so PropertyChanged fires only on a real change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DalleVik.Portable.BluetoothLE
{
    public abstract class BleDevice : System.ComponentModel.INotifyPropertyChanged
    {
        private string _id;
        private string _name;
        private ConnectionState _state;
        private List<IService> _services;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract event EventHandler ServicesDiscovered;

        public abstract void DiscoverServices();

        protected BleDevice()
        {
        }

        public string ID
        {
            get { return _id; }
            protected set
            {
                // The comparison is ordinal, so IDs that differ only in letter case count as a
                // change.
                if(string.Equals(_id, value, StringComparison.Ordinal))
                    return;
                _id = value;
                OnPropertyChanged("ID");
            }
        }

        public string Name
        {
            get { return _name; }
            protected set
            {
                if(string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public ConnectionState State
        {
            get
            {
                return _state;
            }
            set
            {
                if(_state == value)
                    return;
                _state = value;
                OnPropertyChanged("State");
            }
        }

        public List<IService> Services
        {
            get { return _services; }
            protected set
            {
                // The comparison is by reference, so assigning the same list instance, or editing
                // the list in place, raises no notification.
                if(ReferenceEquals(_services,value))
                    return;
                _services = value;
                OnPropertyChanged("Services");
            }
        }

        /// <summary>
        /// A null Name or ID becomes an empty segment, for example "Sensor (AB12)" or " (AB12)".
        /// </summary>
        public override string ToString()
        {
			return Name + " (" + ID + ")";
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a subscriber removed after the null check
            // cannot make the call throw.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed (this,new PropertyChangedEventArgs(propertyName));
        }
    }

}
