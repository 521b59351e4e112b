using DalleVik.Portable.PageModels;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public partial class ExplorePage : LazyLoadPageBase
    {
        public ExplorePage ()
        {
            InitializeComponent ();
        }

        /// <summary>
        /// Forwards the appearance to the bound ExplorePageModel, then records a tab navigation
        /// event; the cast throws if BindingContext is null or another type.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ExplorePageModel)BindingContext).OnAppearing();

            // The event carries the tab name "Explore" as its only attribute.
            var eventData = new Dictionary<string, string>()
            {
                { "tab name", "Explore" }
            };
            App.Localytics.TagEvent(AnalyticsEventTags.CommunityNav.NavigateCommunityTab, eventData);
        }

        protected override void OnDisappearing()
        {
            // Mirrors OnAppearing so the page model sees both ends of the page's visibility.
            base.OnDisappearing();

            ((ExplorePageModel)BindingContext).OnDisappearing();
        }
    }
}
