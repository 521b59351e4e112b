/*
 * A Xamarin.Forms Entry with a nullable HasBorder property that raises a property-changed
 * notification only when its value actually changes, and an event named for backspace on an empty
 * field.
 */
using System.Diagnostics;

namespace DalleVik.Portable
{
    public class CustomFontEntry : Xamarin.Forms.Entry
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool? hasBorder;

        public CustomFontEntry()
        {
        }

        public event System.EventHandler BackspacePressedWhenEmpty;

        public bool? HasBorder
        {
            get { return hasBorder; }
            set
            {
                // Equal values return early, so bindings see no redundant notifications; null is
                // its own state, distinct from false.
                if (Equals(hasBorder, value))
                {
                    return;
                }
                hasBorder = value;
                OnPropertyChanged("HasBorder");
            }
        }
    }
}
