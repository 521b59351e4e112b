/*
 * Holds one distance choice for a bound view: its display text, whether it is selected, an
 * "anywhere" flag, the distance value and the command that selects it. Every setter first compares
 * the new value with the stored one. Only when they differ does it store the value and raise
 * PropertyChanged through RaisePropertyChanged.
 */
using System;
using System.ComponentModel;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class DistanceOptionViewModel : INotifyPropertyChanged
    {
        private string text;
        public string Text
        {
            get => text;
            set
            {
                // Ordinal comparison is case-sensitive, so changing "5 km" to "5 KM" still counts
                // as a change and notifies.
                if (string.Equals(text, value, StringComparison.Ordinal))
                {
                    return;
                }

                text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        private bool isSelected; 
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        private bool isAnywhere;
        public bool IsAnywhere
        {
            get => isAnywhere;
            set 
            {
                if (isAnywhere == value)
                {
                    return;
                }

                isAnywhere = value;
                RaisePropertyChanged(nameof(IsAnywhere));
            } 
        }

        private Distance value;
        public Distance Value
        {
            get => value;
            set
            {
                // Uses Distance's == operator; if that type does not overload it, this compares
                // references, so an equal but separate instance still notifies.
                if (this.value == value)
                {
                    return;
                }

                this.value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        private CommandEx selectDistanceCommand;
        public CommandEx SelectDistanceCommand
        {
            get => selectDistanceCommand;
            set
            {
                // The static object.Equals copes with a null current or new command without
                // throwing.
                if (Equals(selectDistanceCommand, value))
                {
                    return;
                }

                selectDistanceCommand = value;
                RaisePropertyChanged(nameof(SelectDistanceCommand));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional invoke raises nothing when there are no subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
