/*
 * Sets up a group ride tab page that stores its page model and, being marked modal, adds a back
 * toolbar item bound to BackCommand.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.PageModels;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class GroupRidePage : TabPageBase
    {
        readonly GroupRidePageModel pageModel;
        readonly bool isModal;

        public GroupRidePage(GroupRidePageModel pageModel, IFeatureService featureService)
        {
            InitializeComponent();

            this.pageModel = pageModel;
            
            // Must come before UpdateToolbar, which reads isModal to decide whether to add the
            // back item.
            isModal = true;
            UpdateToolbar();
        }

        public override bool IsTabVisible
        {
            get
            {
                return base.IsTabVisible;
            }
        }

        private void UpdateToolbar()
        {
            if (isModal)
            {
                var backToolbarItem = new BackToolbarItem();
                // The path is resolved against the page's BindingContext, so the item acts only if
                // that context has a BackCommand.
                backToolbarItem.SetBinding(MenuItem.CommandProperty, "BackCommand");
                ToolbarItems.Add(backToolbarItem);
            }
        }
    }
}
