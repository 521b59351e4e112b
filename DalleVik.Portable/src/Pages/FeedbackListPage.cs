/*
 * Shows three tappable rows, for reporting an issue, giving feedback and rating the app, each
 * bound by name to a command on the page model, plus a back toolbar item bound to its DoneCommand.
 * The whole layout is built in the constructor; appearing only sends a screen tag.
 */
using System;
using Xamarin.Forms;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Controls;

namespace DalleVik.Portable.Pages
{
	public class FeedbackListPage : PageBase
	{
        private FeedbackListPageModel pageModel;

        public FeedbackListPage(FeedbackListPageModel pageModel) : base()
        {
            this.pageModel = pageModel;

            var background = ColorPalette.LightGray;
            this.BackgroundColor = background;
            Title = StringResources.FeedbackListPageTitle.SkuCasing();

            SetupToolbar();

            Content = CreateContent(background);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.Localytics.TagScreen("Feedback List Page");
        }

        void SetupToolbar()
        {
            var toolbarItem = new BackToolbarItem();
            // The toolbar item gets the page model as its own binding context, so the DoneCommand
            // path resolves against it.
            toolbarItem.BindingContext = this.pageModel;
            toolbarItem.SetBinding(MenuItem.CommandProperty, nameof(pageModel.DoneCommand));
            ToolbarItems.Add(toolbarItem);
        }

        View CreateContent(Color background)
        {
            var containerLayout = new StackLayout
            {
                BackgroundColor = background,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    CreateView(StringResources.FeedbackPopupReportIssue, nameof(this.pageModel.ReportIssueCommand)),
                    CreateView(StringResources.FeedbackPopupGiveFeedback, nameof(this.pageModel.GiveFeedbackCommand)),
                    CreateView(StringResources.FeedbackPopupRateInAppStore, nameof(this.pageModel.RateAppCommand))
                }
            };

            // Marks the container itself as outside the accessibility tree.
            containerLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            return containerLayout;
        }

        /// <summary>
        /// The row's command binds by the given property name against the row's inherited binding
        /// context; every row made here is flagged IsLastRow.
        /// </summary>
        View CreateView(string title, string commandBinding)
        {
            var view = new ListRowView(title)
            {
                IsLastRow = true
            };
            view.SetBinding(ListRowViewBase.CommandProperty, commandBinding);

            // Automation id is "cel" plus the title with spaces removed, e.g. a title "Give
            // feedback" yields "celGivefeedback"; titles come from string resources, so the id
            // follows the resource text.
            var automationId = "cel" + title.Replace(" ", string.Empty);
            view.AutomationId = automationId;

            return view;
        }
    }
}
