/*
 * Holds the list of offline maps handed over during navigation and offers a Done command that goes
 * back. OnNavigatedTo expects the navigation parameter to be an object array whose first element
 * is the collection, and assigns it to ListSource, which raises a change notification for the
 * bound list.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class OfflineMapListPageModel : PageModelBase
    {
        #region Commands
        CommandEx doneCommand;
        #endregion

        ObservableCollection<OfflineMap> listSource;
        public ObservableCollection<OfflineMap> ListSource
        {
            get
            {
                return listSource;
            } 
            set
            {
                // ObservableCollection does not override ==, so this compares references.
                // Assigning the same collection instance again raises no notification.
                if (listSource == value)
                {
                    return;
                }

                listSource = value;
                RaisePropertyChanged("ListSource");
            }
        }

        public CommandEx DoneCommand
        {
            get
            {
                // Created lazily on first access, and it can always execute. The argument is cast
                // to bool, so a null or non-bool parameter throws before GoBack runs.
                return doneCommand ?? (doneCommand = new CommandEx(async args => await GoBack((bool)args), (_) => true, "DoneCommand"));
            }
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Throws InvalidCastException if the parameter is not an object array, or if its first
            // element is not an ObservableCollection<OfflineMap>.
            var args = (object[])navEventArgs.Parameter;
            ListSource = (ObservableCollection<OfflineMap>)args[0];
            // Task.Delay(0) returns an already completed task, so the method does no real
            // asynchronous work.
            await Task.Delay(0);
        }
    }
}
