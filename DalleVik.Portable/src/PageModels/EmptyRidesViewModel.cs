/*
 * Holds the bindable state for the empty rides view: whether a ride is recording and the command
 * that starts or stops tracking.
 */
namespace DalleVik.Portable.PageModels
{
    public class EmptyRidesViewModel : ViewModelBase
    {
        CommandEx trackOrStopMyRideCommand;
        public CommandEx TrackOrStopMyRideCommand
        {
            get => trackOrStopMyRideCommand;
            set
            {
                // The command is set from outside. The setter raises a change only for a different
                // instance.
                if (Equals(trackOrStopMyRideCommand, value))
                {
                    return;
                }

                trackOrStopMyRideCommand = value;
                RaisePropertyChanged(nameof(TrackOrStopMyRideCommand));
            }
        }

        bool isRecording;
        public bool IsRecording
        {
            get => isRecording;
            set
            {
                if (isRecording == value)
                {
                    return;
                }

                isRecording = value;
                RaisePropertyChanged(nameof(IsRecording));
            }
        }

        public EmptyRidesViewModel() { }
    }
}
