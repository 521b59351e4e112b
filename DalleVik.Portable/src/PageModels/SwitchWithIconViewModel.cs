/*
 * Holds an arbitrary value and an on/off flag for data binding, and raises PropertyChanged with
 * the property's name whenever either one actually changes.
 */
using System.ComponentModel;

namespace DalleVik.Portable.PageModels
{
    public class SwitchWithIconViewModel : INotifyPropertyChanged
    {
        public SwitchWithIconViewModel()
        {
        }

        private object value;
        public object Value
        {
            get { return this.value; }
            set
            {
                // object.Equals handles null on either side, so assigning an equal value, or null
                // again, raises no event.
                if (object.Equals(this.value, value))
                    return;
                this.value = value;
                OnPropertyChanged("Value");
            }
        }

        private bool isOn;
        public bool IsOn
        {
            get { return isOn; }
            set
            {
                if (isOn == value)
                    return;
                isOn = value;
                OnPropertyChanged("IsOn");
            }
        }

        /// <summary>
        /// Keeps event subscribers out of serialized copies of this object.
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first stops an unsubscribe on another thread from nulling it
            // between the check and the call.
            PropertyChangedEventHandler eh = PropertyChanged;
            if (eh != null)
                eh(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
