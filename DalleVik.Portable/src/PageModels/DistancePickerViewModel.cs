/*
 * Keeps a list of distance options and the one selected. Setting SelectedDistance raises
 * PropertyChanged, and the handler attached in the constructor catches it. That handler walks
 * Options, flags the matching option and gives every option the select command. Running that
 * command from an option sets SelectedDistance again, which closes the loop.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PropertyChanged;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.PageModels
{
    public class DistancePickerViewModel : INotifyPropertyChanged
    {
        private DistanceOptionViewModel selectedDistance;

        public ObservableCollection<DistanceOptionViewModel> Options = new ObservableCollection<DistanceOptionViewModel>();

        public DistancePickerViewModel()
        {
            PropertyChanged += DistancePickerViewModel_PropertyChanged;
        }

        ~DistancePickerViewModel()
        {
            PropertyChanged -= DistancePickerViewModel_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DistanceOptionViewModel SelectedDistance
        {
            get => selectedDistance;
            set
            {
                // Returning early for an equal value keeps the handler from walking Options again
                // when the same option is chosen twice.
                if (Equals(selectedDistance, value))
                {
                    return;
                }

                selectedDistance = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A new command is built on each read, and any argument that is not a
        /// DistanceOptionViewModel is ignored.
        /// </summary>
        public CommandEx SelectDistanceCommand => new CommandEx(arg =>
        {
            if (!(arg is DistanceOptionViewModel distance))
            {
                return;
            }

            SelectedDistance = distance;
        });

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void DistancePickerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SelectedDistance))
            {
                foreach (var distanceOption in Options)
                {
                    // Meters are compared with a 0.1 tolerance rather than exactly: with 1000
                    // selected, an option at 1000.05 is flagged and one at 1000.2 is not.
                    distanceOption.IsSelected = Math.Abs(distanceOption.Value.Meters - SelectedDistance.Value.Meters) < 0.1;
                    distanceOption.SelectDistanceCommand = SelectDistanceCommand;
                }
            }
        }
    }
}
