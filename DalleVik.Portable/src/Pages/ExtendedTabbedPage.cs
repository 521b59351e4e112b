/*
 * Tabbed page that raises CurrentPageReselected whenever outside code calls
 * InvokeCurrentPageReselected. The constructor subscribes the page to its own event, so each raise
 * also reaches the virtual OnCurrentPageReselected hook that subclasses override.
 */
namespace DalleVik.Portable.Pages
{
    using System;
    using System.ComponentModel;
    using Xamarin.Forms;

    public class ExtendedTabbedPage : TabbedPage
    {
        public event EventHandler CurrentPageReselected;

        public ExtendedTabbedPage()
        {
            this.CurrentPageReselected += this.InternalOnCurrentPageReselected;
        }
        ~ExtendedTabbedPage()
        {
            this.CurrentPageReselected -= this.InternalOnCurrentPageReselected;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void InvokeCurrentPageReselected()
        {
            if (this.CurrentPageReselected != null)
                this.CurrentPageReselected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Empty by default; override to react when the already selected tab is chosen again.
        /// </summary>
        protected virtual void OnCurrentPageReselected()
        {
        }

        void InternalOnCurrentPageReselected(object sender, EventArgs e)
        {
            this.OnCurrentPageReselected();
        }
    }
}
