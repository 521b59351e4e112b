/*
 * Hosts the four child page models behind the community tabs, all supplied through the
 * constructor. When the page is navigated back to, it routes the parameter by its runtime type to
 * the child that handles it. Activity-feed reloads and deleted-post results go to
 * ActivityPageModel, and event parameters go to MyEventsPageModel. The base handler runs afterward
 * in every case. Lazy initialization delegates only to ActivityPageModel, so the other children
 * are not initialized here.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    public class CommunityTabbedPageModel : LazyLoadPageModelBase
    {
        private IFeatureService featureService;

        private ActivityPageModel activityPageModel;

        private FavoritesPageModel favoritesPageModel;

        private MyEventsPageModel myEventsPageModel;

        private ExplorePageModel explorePageModel;

        public CommunityTabbedPageModel(
            FavoritesPageModel favoritesPageModel,
            MyEventsPageModel myEventsPageModel,
            ActivityPageModel activityPageModel,
            ExplorePageModel explorePageModel,
            IFeatureService featureService
            )
        {
            // The constructor assigns through the property setters, so each child raises its
            // change notification on first assignment.
            ActivityPageModel = activityPageModel;
            FavoritesPageModel = favoritesPageModel;
            MyEventsPageModel = myEventsPageModel;
            ExplorePageModel = explorePageModel;
            this.featureService = featureService;
        }

        public ActivityPageModel ActivityPageModel
        {
            get => activityPageModel;
            set
            {
                if (Equals(activityPageModel, value))
                {
                    return;
                }

                activityPageModel = value;
                RaisePropertyChanged(nameof(ActivityPageModel));
            }
        }

        public FavoritesPageModel FavoritesPageModel
        {
            get => favoritesPageModel;
            set
            {
                if (Equals(favoritesPageModel, value))
                {
                    return;
                }

                favoritesPageModel = value;
                RaisePropertyChanged(nameof(FavoritesPageModel));
            }
        }

        public MyEventsPageModel MyEventsPageModel
        {
            get => myEventsPageModel;
            set
            {
                if (Equals(myEventsPageModel, value))
                {
                    return;
                }

                myEventsPageModel = value;
                RaisePropertyChanged(nameof(MyEventsPageModel));
            }
        }

        public ExplorePageModel ExplorePageModel
        {
            get => explorePageModel;
            set
            {
                if (Equals(explorePageModel, value))
                {
                    return;
                }

                explorePageModel = value;
                RaisePropertyChanged(nameof(ExplorePageModel));
            }
        }

        /// <summary>
        /// The title comes from localized resources rather than from any child model.
        /// </summary>
        public string Title => StringResources.CommunityTabTitle;

        /// <summary>
        /// The checks are exclusive and ordered, so a parameter reaches at most one child. Any
        /// other type is passed only to the base handler.
        /// </summary>
        public override async Task OnNavigatingBackTo(object parameter)
        {
            if (parameter is ActivityFeedLoadManager activityLoadParameter)
            {
                // This is, for example, the Reload manager sent by CommunityPreviewPostPageModel
                // after an edited post is saved.
                await ActivityPageModel.OnNavigatingBackTo(activityLoadParameter);
            }
            else if (parameter is PostDeletedResult deletedParam)
            {
                // A deleted-post result also goes to the activity feed, which is where posts are
                // listed.
                await ActivityPageModel.OnNavigatingBackTo(deletedParam);
            }
            else if (parameter is EventNavigationParameter eventParameter)
            {
                await MyEventsPageModel.OnNavigatingBackTo(eventParameter);
            }

            // The base handler runs after any child has finished, including when the parameter
            // matched none of the types above.
            await base.OnNavigatingBackTo(parameter);
        }

        /// <summary>
        /// Only the activity tab's initialization result is returned as this page's result, so its
        /// success decides whether the lazy load counts as complete.
        /// </summary>
        protected override Task<bool> OnInitializeAsync() => ActivityPageModel.InitializeAsync();
    }
}
