/*
 * Adds a single "done" toolbar item when the page appears and tells its page model when the page
 * disappears. The item wired to the model's BackCommand is a DoneToolbarItem when
 * AreTopButtonsVisible is true and a plain ToolbarItem otherwise.
 */
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalleVik.Portable.Controls;
using DalleVik.Portable.I18n;
using DalleVik.Portable.PageModels;
using System.Reactive.Disposables;

namespace DalleVik.Portable.Pages
{
    public partial class ToolsPage : PageBase
    {
        public ToolsPage()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The Count == 0 check stops repeat appearances from adding a second item, and nothing
            // is added unless the binding context is a ToolsPageModel.
            if (BindingContext is ToolsPageModel pageModel && ToolbarItems.Count == 0) {

                if (pageModel.AreTopButtonsVisible) {
                    var buttonItem
                        = new DoneToolbarItem(DeviceInfo.Platform == DevicePlatform.iOS);
                    // Bound by path, so the command is resolved from the item's binding context
                    // rather than assigned directly as in the other branch.
                    buttonItem.SetBinding(MenuItem.CommandProperty, "BackCommand");
                    ToolbarItems.Add(buttonItem);
                }
                else {
                    var item = new ToolbarItem();
                    item.Text = StringResources.ToolbarItemDone;
                    item.Order = ToolbarItemOrder.Primary;
                    item.Command = pageModel.BackCommand;
                    ToolbarItems.Add(item);
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Forwarded only when the binding context is a ToolsPageModel.
            if (BindingContext is ToolsPageModel pageModel) {
                 pageModel.OnDisappearing();
            }
        }
    }
}
