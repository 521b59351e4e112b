/*
 * Code-behind for a popup page usable through INavigablePage, which forwards that interface's
 * event and binding context to the page's own members.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    public partial class IgnitionSecurityInfoPopupPage : PopupPage, INavigablePage
    {
        public event EventHandler PageAppearing;

        public IgnitionSecurityInfoPopupPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handlers added through the interface subscribe directly to the page's inherited
        /// Disappearing event.
        /// </summary>
        event EventHandler INavigablePage.Disappearing
        {
            add { this.Disappearing += value; }
            remove { this.Disappearing -= value; }
        }

        object INavigablePage.BindingContext
        {
            get { return this.BindingContext; }
            set { this.BindingContext = value; }
        }
    }
}
