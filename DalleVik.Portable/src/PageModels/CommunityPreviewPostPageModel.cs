/*
 * Lets a rider preview a community post that links to one of their models, or edit an existing
 * post, and then submit it. OnNavigatingTo reads CommunityPreviewPostPageModelArguments on a
 * background thread. It either builds a fresh ActivityListItem from a ModelBase, using the rider
 * profile as the sharer, or loads an existing ActivityListItem and pre-fills the title,
 * description and terms. Post then builds a CommunityItemDto from Item and the user's text. It
 * creates the item when Item.Guid is Guid.Empty and updates it otherwise, and navigates
 * differently in each case. IsLoading is shared by both flows, and it disables PostCommand while
 * work is in progress.
 */
using System;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs;
using DalleVik.Portable.Services;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalleVik.Portable.PageModels
{
    public class CommunityPreviewPostPageModel : PageModelBase
    {
        private readonly IAuthenticationService authenticationService;

        private readonly ICommunityService communityItemService;

        private readonly INavigationService navigationService;

        private readonly IRiderProfileServiceClient riderProfileServiceClient;

        private readonly IUserDialogs userDialogs;

        private readonly IEventHub eventHub;

        private readonly IFeedbackService feedbackService;
        private readonly IThreadInvocationHelper threadHelper;
        private ActivityListItem item;

        private bool isLoading;

        private string userProvidedTitle;

        private string userProvidedDescription;

        private string titlePlaceholderText;

        private bool termsAccepted;

        private bool showBackButton;

        public CommunityPreviewPostPageModel(
            IRiderProfileServiceClient riderProfileServiceClient,
            INavigationService navigationService,
            IAuthenticationService authenticationService,
            ICommunityService communityItemService,
            IUserDialogs userDialogs,
            IEventHub eventHub,
            IFeedbackService feedbackService,
            IThreadInvocationHelper threadHelper
        )
        {
            this.authenticationService = authenticationService;
            this.communityItemService = communityItemService;
            this.navigationService = navigationService;
            this.userDialogs = userDialogs;
            this.riderProfileServiceClient = riderProfileServiceClient;
            this.eventHub = eventHub;
            this.feedbackService = feedbackService;
            this.threadHelper = threadHelper;
        }

        public ActivityListItem Item
        {
            // When nothing has been assigned, each read returns a new, unstored instance, so
            // changes made to that object are lost.
            get => item ?? new ActivityListItem();
            set
            {
                if (Equals(item, value))
                {
                    return;
                }

                item = value;
                // SharedByInfo is derived from the item field, so it is re-announced alongside
                // Item.
                RaisePropertyChanged(nameof(SharedByInfo));
                RaisePropertyChanged(nameof(Item));
            }
        }

        public string UserProvidedTitle
        {
            get => userProvidedTitle;
            set
            {
                if (string.Equals(userProvidedTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                userProvidedTitle = value;
                // TitlePreview depends on this value and on TitlePlaceholderText, so setting
                // either one raises it.
                RaisePropertyChanged(nameof(TitlePreview));
                RaisePropertyChanged(nameof(UserProvidedTitle));
            }
        }

        public string UserProvidedDescription
        {
            get => userProvidedDescription;
            set
            {
                if (string.Equals(userProvidedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                userProvidedDescription = value;
                // DescriptionProvided is computed from this text and must be refreshed with it.
                RaisePropertyChanged(nameof(DescriptionProvided));
                RaisePropertyChanged(nameof(UserProvidedDescription));
            }
        }

        public string TitlePlaceholderText
        {
            get => titlePlaceholderText;
            private set
            {
                if (string.Equals(titlePlaceholderText, value, StringComparison.Ordinal))
                {
                    return;
                }

                titlePlaceholderText = value;
                RaisePropertyChanged(nameof(TitlePreview));
                RaisePropertyChanged(nameof(TitlePlaceholderText));
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value)
                {
                    return;
                }

                isLoading = value;
                // PostCommand builds a new command on every read. Raising its change makes
                // bindings fetch one whose can-execute check reads the new IsLoading value.
                RaisePropertyChanged(nameof(PostCommand));
                RaisePropertyChanged();
                PostCommand.ChangeCanExecute();
            }
        }

        public bool TermsAccepted
        {
            get => termsAccepted;
            set
            {
                if (termsAccepted == value)
                {
                    return;
                }

                termsAccepted = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowBackButton
        {
            get => showBackButton;
            private set
            {
                if (showBackButton == value)
                {
                    return;
                }

                showBackButton = value;
                RaisePropertyChanged();
            }
        }
        public ICommand BackCommand => new CommandEx(async () => await navigationService.PopModal());

        /// <summary>
        /// For example, with an empty title and the placeholder "Ride A", this yields "Ride A";
        /// once the user types "Sunday", it yields "Sunday".
        /// </summary>
        public string TitlePreview => !string.IsNullOrEmpty(UserProvidedTitle) ? UserProvidedTitle : TitlePlaceholderText;

        public bool DescriptionProvided => !string.IsNullOrEmpty(UserProvidedDescription);

        /// <summary>
        /// This reads the field rather than Item, so it returns an empty model until an item is
        /// assigned.
        /// </summary>
        public SharedByRiderModel SharedByInfo => item?.SharedByRiderInfo ?? new SharedByRiderModel();

        /// <summary>
        /// The command cannot execute while IsLoading is true, which blocks a second submission
        /// during a save or the initial load.
        /// </summary>
        public CommandEx PostCommand => new CommandEx(async () => await Post(), () => !IsLoading);

        public CommandEx OpenCommunityPolicyCommand => new CommandEx(() => navigationService.NavigateToModal<CommunityPolicyPageModel>());

        public override async Task OnNavigatingTo(object parameter)
        {
            // If the arguments have the wrong type or Parameter is null, the method returns before
            // setting ShowBackButton or starting any loading.
            if (!(parameter is CommunityPreviewPostPageModelArguments args) || args?.Parameter == null)
            {
                return;
            }
            ShowBackButton = args.ShowBackButton;
            // This is fire-and-forget, so base.OnNavigatingTo runs without waiting for the profile
            // fetch.
            threadHelper.InvokeOnBackgroundThread(async () =>
            {
                IsLoading = true;
                try
                {
                    try
                    {
                        var userProfile = authenticationService.CurrentAuthenticatedUserProfile;
                        var riderProfile = await riderProfileServiceClient.GetRiderProfile(true);

                        if (args.Parameter is ModelBase modelBase)
                        {
                            // A ModelBase means a new post, built here without a Guid. Post
                            // therefore sends it through the create branch when its Guid is
                            // Guid.Empty.
                            var entityType = new EntityTypeProcessorService().GetEntityTypeByModel(modelBase);
                            var activityItem = new ActivityListItem
                            {
                                Name = modelBase.Name,
                                EntityType = entityType,
                                Model = modelBase,
                                SharedByRiderInfo = new SharedByRiderModel { Name = riderProfile.Name, RiderId = userProfile.RiderId },
                                SharedOnDate = DateTime.UtcNow,
                            };
                            // The model's name becomes the placeholder, so TitlePreview shows it
                            // until the user enters a title.
                            TitlePlaceholderText = activityItem.Name;
                            Item = activityItem;
                        }
                        else if (args.Parameter is ActivityListItem editingItem)
                        {
                            // An ActivityListItem means an existing post is being edited. Its text
                            // is copied into the editable fields, and TermsAccepted is set so Post
                            // proceeds without the legal notice.
                            Item = editingItem;
                            UserProvidedDescription = Item.Description;
                            UserProvidedTitle = Item.Name;
                            TermsAccepted = true;
                        }
                    }
                    catch
                    {
                        // Any failure in the block above shows a generic alert and closes this
                        // modal. This includes the profile fetch or a null profile or user.
                        await userDialogs.AlertAsync(StringResources.AlertUnknownError);
                        await navigationService.PopModal();
                    }
                }
                finally
                {
                    // The finally block resets IsLoading even if the alert or the modal pop
                    // throws.
                    IsLoading = false;
                }
            }).Forget();

            await base.OnNavigatingTo(parameter);
        }

        protected async Task Post()
        {
            if (TermsAccepted)
            {
                IsLoading = true;
                // The switch to the Community tab is published before the save is attempted, so it
                // happens whether or not the save succeeds.
                eventHub.Publish(new NavigateToTabMessage(TabType.Community));
                // An empty user title falls back to Item.Name. LinkedItem.Id is the linked model's
                // Guid, which is separate from the community item's own id set below.
                var model = new CommunityItemDto
                {
                    Name = !string.IsNullOrEmpty(UserProvidedTitle) ? UserProvidedTitle : Item.Name,
                    Description = UserProvidedDescription,
                    LinkedItem = new CommunityLinkedItemDto
                    {
                        EntityType = Item.EntityType,
                        Id = Item.Model.Guid
                    }
                };

                try
                {
                    // A new item gets a fresh id and simply closes the modal. An edited item keeps
                    // its id and pops to root with a Reload manager. CommunityTabbedPageModel
                    // forwards that manager to ActivityPageModel.
                    if (Item.Guid == Guid.Empty)
                    {
                        model.Id = Guid.NewGuid();
                        await communityItemService.CreateUserCommunityItem(model);
                        await navigationService.PopModal();
                    }
                    else
                    {
                        model.Id = Item.Guid;
                        await communityItemService.UpdateUserCommunityItem(model);
                        await navigationService.PopToRootAsync(new ActivityFeedLoadManager(ActivityFeedReloadType.Reload));
                    }

                    // The feedback popup is reached only when the create or update and the
                    // navigation complete without throwing.
                    await feedbackService.TriggerPopup();
                }
                catch (Exception ex)
                {
                    // Only these two exception types produce a message; any other exception is
                    // caught with no alert.
                    if (ex is ImagePostRequestException || ex is ContentRejectedException)
                    {
                        // The same images and profanity message is used for both exception types.
                        var message = GenerateObjectionableContentMessage(ContentFilterType.Images, ContentRejectedReasonType.ContainsProfanity);

                        userDialogs.Alert(message, StringResources.ObjectionableContentTitle, StringResources.OkButtonText);
                    }
                }

                // Every exception is caught above, so this line always runs after an attempted
                // post and re-enables PostCommand.
                IsLoading = false;
            }
            else
            {
                // Without accepted terms, nothing is sent and IsLoading is left unchanged.
                userDialogs.Alert(StringResources.CommunityPreviewLegalNoticeMessage, StringResources.CommunityPreviewLegalNoticeTitle, StringResources.OkButtonText);
            }
        }
    }
}
