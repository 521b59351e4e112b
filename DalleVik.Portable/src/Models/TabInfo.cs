/*
 * Describes one tab by name, icon and navigation action, raising PropertyChanged itself and only
 * when a value actually changes.
 */
using PropertyChanged;
using DalleVik.Portable.PageModels;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    [AddINotifyPropertyChangedInterface]
    public class TabInfo : INotifyPropertyChanged
    {
        private string name;
        private ImageSource icon;
        private NavAction action;

        /// <summary>
        /// field: NonSerialized keeps the event's subscriber list out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => name;
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public ImageSource Icon
        {
            get => icon;
            set
            {
                // object.Equals treats two nulls as equal and otherwise defers to the icon's own
                // Equals. For a type without an override, that means only the same instance counts
                // as equal.
                if (Equals(icon, value))
                    return;
                icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public NavAction Action
        {
            get => action;
            set
            {
                if (action == value)
                    return;
                action = value;
                OnPropertyChanged(nameof(Action));
            }
        }

        /// <summary>
        /// Raises the event with the given property name; with no subscribers nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
