/*
 * Drawer view model whose close command runs the inherited DoneCommand and then publishes a
 * navigation message carrying a NoDrawerViewModel, which RideAnnotationManager takes as "no
 * drawer" and uses to clear pin selection. It also exposes an IsClosing flag that raises change
 * notification only when its value actually changes.
 */
namespace DalleVik.Portable.PageModels
{
    public class DrawerViewModel : DrawerViewModelBase
    {
        CommandEx closeDrawerCommand;

        public DrawerViewModel()
        {
        }

        public CommandEx CloseDrawerCommand
        {
            get
            {
                // Built on first read and cached, so every read returns the same command instance.
                return this.closeDrawerCommand ?? (
                    this.closeDrawerCommand = new CommandEx(() =>
                                                          {
                                                              this.DoneCommand.Execute(null);
                                                              this.Publish<NavigateToMapItemDetailMessage>(new NavigateToMapItemDetailMessage(new NoDrawerViewModel()));
                                                          }, "CloseDrawerCommand"));
            }
        }
        private bool _isClosing;
        public bool IsClosing
        {
            get { return _isClosing; }
            set
            {
                if (_isClosing != value)
                {
                    _isClosing = value;
                    RaisePropertyChanged("IsClosing");
                }
            }
        }
    }
}
