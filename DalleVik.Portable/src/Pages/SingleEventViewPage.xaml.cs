/*
 * Shows a single event: an image list plus an Edit toolbar button that appears or disappears as
 * the page model's edit permission changes. The page's appearing and disappearing are passed on to
 * the page model's commands. Toolbar changes are queued through the thread helper, so they may
 * take effect after the calling method returns.
 */
using Microsoft.Extensions.DependencyInjection;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.I18n;
using DalleVik.Portable.PageModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalleVik.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleEventViewPage : ContentPage
    {
        private readonly IThreadInvocationHelper threadHelper;
        private SingleEventViewPageModel pageModel;
        private ToolbarItem editButton;

        public SingleEventViewPage(SingleEventViewPageModel pageModel, IThreadInvocationHelper threadHelper)
        {
            this.pageModel = pageModel;
            this.threadHelper = threadHelper;
            InitializeComponent();

            // Each image cell gets a reference to the scroll view that hosts it.
            imageScrollView.ItemTemplate = new DataTemplate(() => new Controls.EventImageCell(imageScrollView));

            // This sets the starting state; later changes arrive through ShowEditChanged.
            if (pageModel.ShowEditButton)
            {
                AddEditToolbarItem();
            }

            pageModel.ShowEditChanged += (sender, canEdit) =>
            {
                if (canEdit)
                {
                    AddEditToolbarItem();
                }
                else
                {
                    RemoveEditToolbarItem();
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.pageModel.PageOnAppearing.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.pageModel.PageOnDisappearing.Execute(null);
        }

        private void AddEditToolbarItem()
        {
            // The button is created once and reused after that, so removing it and adding it again
            // keeps the same item and its EditCommand binding, which resolves against the page's
            // binding context.
            if (this.editButton == null)
            {
                this.editButton = new ToolbarItem
                {
                    Text = StringResources.ToolbarItemEdit,
                    Priority = 1,
                    AutomationId = "btnEdit"
                };

                this.editButton.SetBinding(MenuItem.CommandProperty, "EditCommand");
            }

            if (!this.ToolbarItems.Contains(editButton))
            {
                this.threadHelper.BeginInvoke(() =>
                {
                    this.ToolbarItems.Add(editButton);
                });
            }
        }

        private void RemoveEditToolbarItem()
        {
            // If the button was never created, editButton is null, the check fails and nothing is
            // queued.
            if (this.ToolbarItems.Contains(editButton))
            {
                this.threadHelper.BeginInvoke(() =>
                {
                    this.ToolbarItems.Remove(editButton);
                });
            }
        }
    }
}
