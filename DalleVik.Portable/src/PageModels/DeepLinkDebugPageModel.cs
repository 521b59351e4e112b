/*
 * Shows the dictionary passed in on forward navigation as a two-column list for inspection.
 * OnNavigatedTo turns the dictionary into KeyValPair rows and puts a fixed header row first, and
 * the view reads the result through KeyValueList. DoneCommand goes back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class DeepLinkDebugPageModel : PageModelBase
    {
        /// <summary>
        /// Created the first time DoneCommand is read, so bindings always get the same command
        /// instance.
        /// </summary>
        CommandEx doneCommand;

        ObservableCollection<KeyValPair> keyValueCollection;

        public DeepLinkDebugPageModel()
        {

        }
        public CommandEx DoneCommand
        {
            get
            {
                return doneCommand ?? (doneCommand = new CommandEx(async () =>
                {
                    await GoBack(false);
                }, () =>
                {
                    // The command can always run; there is no state that disables leaving the
                    // page.
                    return true;
                }));
            }
        }

        public ObservableCollection<KeyValPair> KeyValueList
        {
            get
            {
                return keyValueCollection;
            }
            set
            {
                // Assigning the same collection instance again raises no change notification.
                if (Equals(KeyValueList, value))
                {
                    return;
                }

                keyValueCollection = value;
                RaisePropertyChanged(nameof(KeyValueList));
            }
        }

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            await Task.Delay(0);
            // On a return (backward) visit the list from the earlier forward visit is kept as it
            // is.
            if (!navEventArgs.Forward)
            {
                return;
            }

            // A parameter that is not a Dictionary<string, string>, null included, leaves
            // KeyValueList as it was (null on a first visit).
            if (navEventArgs.Parameter != null && navEventArgs.Parameter is Dictionary<string, string>)
            {
                var param = (Dictionary<string, string>)navEventArgs.Parameter;
                List<KeyValPair> list = param.Select(kv => new KeyValPair(kv.Key, kv.Value)).ToList();

                // The header goes at index 0, so a dictionary with 3 entries gives 4 rows:
                // KEYS/VALUES first, then the entries in dictionary enumeration order.
                list.Insert(0, new KeyValPair("KEYS", "VALUES")); //Header rows

                KeyValueList = new ObservableCollection<KeyValPair>(list);

            }
        }

        public class KeyValPair
        {
            public KeyValPair(string key, string value)
            {
                Key = key;
                Value = value;
            }
            public string Key { get; set; }
            public string Value { get; set; }
        }
    }
}
