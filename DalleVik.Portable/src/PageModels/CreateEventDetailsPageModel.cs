/*
 * Backs the last step of creating or editing an event: it holds the event being built, the list of
 * content items attached to it, and the commands the page binds to. Navigation forward supplies a
 * CreateEventArguments, whose event and saved content seed the page, and returning from the item
 * list page replaces the content with the user's new selection. Saving writes the content's
 * collection items onto the event, creates or updates it through the event service, and keeps the
 * linked community post in step with the event's visibility. It then synchronizes the event,
 * closes the modal, and opens the event view only for a newly created event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.DTOs;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Storage;
using DalleVik.Portable.Synchronizer2;
using Splat;

namespace DalleVik.Portable.PageModels
{
	public class CreateEventDetailsPageModel : PageModelBase
	{
		readonly IEventService eventService;
		readonly ICommunityService communityService;
		readonly INavigationService navigationService;
		readonly IUserDialogs userDialogs;
		readonly IEventRepository eventRepository;
		readonly IEntityTypeProcessorService entityTypeProcessorService;

		CommandEx addContentCommand;
		CommandEx removeItemFromEventCommand;

		bool coverImageUpdated;

		Event eventModel;
		public Event Event
		{
			get { return eventModel; }
			private set
			{
				if (Equals(eventModel, value))
					return;
				eventModel = value;
				RaisePropertyChanged(nameof(Event));
			}
		}

		/// <summary>
		/// Starts as an empty collection, but the public setter can replace it, including with
		/// null, which is why PopulateEventContentItems and CreateEvent check it for null.
		/// </summary>
		ObservableCollection<CollectionItemViewModel> eventContent = new ObservableCollection<CollectionItemViewModel>();
		public ObservableCollection<CollectionItemViewModel> EventContent
		{
			get { return eventContent; }
			set
			{
				if (Equals(EventContent, value))
					return;
				eventContent = value;
				// The two content commands are raised along with EventContent so that bindings
				// re-read them when the collection instance is swapped.
				RaisePropertyChanged(nameof(RemoveItemFromEventCommand));
				RaisePropertyChanged(nameof(AddContentCommand));
				RaisePropertyChanged(nameof(EventContent));
			}
		}

		public string PageTitle => EditMode ? StringResources.CreateEventPageTitleEditMode : StringResources.CreateEventPageTitle;

		bool editMode;
		public bool EditMode
		{
			get { return editMode; }
			set
			{
				if (editMode == value)
					return;
				editMode = value;
				RaisePropertyChanged(nameof(PageTitle));
				RaisePropertyChanged(nameof(SaveButtonText));
				RaisePropertyChanged(nameof(EditMode));
			}
		}
		public string SaveButtonText => EditMode ? StringResources.SaveText : StringResources.ToolbarItemCreate;

		public string AddContentButtonText => AppConfig.AppSku == AppSku.ORV ? StringResources.CreateEventDetailsPageAddContentButtonTextOffRoad : StringResources.CreateEventDetailsPageAddContentButtonTextOnRoad;

		public CreateEventDetailsPageModel(IEventService eventService, IUserDialogs userDialogs, IEntityTypeProcessorService entityTypeProcessorService, ICommunityService communityService,
			INavigationService navigationService, IEventRepository eventRepository, ISynchronizer synchronizer)
		{
			this.eventService = eventService;
			this.userDialogs = userDialogs;
			this.entityTypeProcessorService = entityTypeProcessorService;
			this.communityService = communityService;
			this.navigationService = navigationService;
			this.eventRepository = eventRepository;
		}

		/// <summary>
		/// Unlike the content commands, a new command instance is built on every read of this
		/// property, as with SaveEventCommand.
		/// </summary>
		public CommandEx BackCommand => new CommandEx(async () => await GoBack());


		/// <summary>
		/// Created on first read and cached; a parameter that is not a CollectionItemViewModel is
		/// ignored, and an item not in the list is left alone by Remove.
		/// </summary>
		public CommandEx RemoveItemFromEventCommand => removeItemFromEventCommand = removeItemFromEventCommand ?? new CommandEx((selectedItem) =>
			{
				if (selectedItem is CollectionItemViewModel item)
				{
					EventContent.Remove(item);
				}
			});

		public CommandEx SaveEventCommand => new CommandEx(async () => await CreateEvent());

		/// <summary>
		/// Hands the models already in the event to the item list page; the user's final selection
		/// comes back through OnNavigatingBackTo.
		/// </summary>
		public CommandEx AddContentCommand => addContentCommand = addContentCommand ?? new CommandEx(() =>
			{
				var modelsInEvent = new List<ModelBase>();
				foreach (var item in EventContent)
				{
					modelsInEvent.Add(item.Model);
				}

				navigationService.NavigateTo<ItemListTabbedPageModel>(modelsInEvent);
			});

		public override Task OnNavigatingBackTo(object parameter)
		{
			// Only an enumerable of models is accepted; any other return parameter leaves the
			// current content untouched.
			if (parameter is IEnumerable<ModelBase> models)
			{
				PopulateEventContentItems(models);
			}

			return base.OnNavigatingBackTo(parameter);
		}

		public override async Task OnNavigatingTo(object parameter)
		{
			await OnNavigatedTo(new PageModelNavigationEventArgs(parameter, PageModelNavigationMode.Forward));
			// Passing null as the property name signals that every property changed, so all
			// bindings refresh after the event has been loaded.
			RaisePropertyChanged(null);
		}

		protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
		{
			// A null parameter, a non-forward navigation, a parameter of the wrong type or a null
			// event all send the user back, yet base.OnNavigatedTo still runs afterwards.
			if (navEventArgs?.Parameter != null && navEventArgs.PageModelNavigationMode == PageModelNavigationMode.Forward)
			{
				if (navEventArgs.Parameter is CreateEventArguments arg)
				{
					if (arg.Event != null)
					{
						EditMode = arg.IsEditing;
						Event = arg.Event;
						coverImageUpdated = arg.CoverImgUpdated;

						var savedContent = await eventService.GetEventContent(Event);
						// A null result keeps whatever content the list already holds.
						if (savedContent != null)
						{
							PopulateEventContentItems(savedContent);
						}
					}
					else
					{
						// Something went wrong let's revert back to Community 
						await GoBack();
					}
				}
				else
				{
					// Something went wrong let's revert back to Community 
					await GoBack();
				}
			}
			else
			{
				await GoBack();
			}

			await base.OnNavigatedTo(navEventArgs);
		}

		async Task CreateEvent()
		{
			// The loading overlay is hidden in the catch block before an alert appears and again
			// in finally, so it is gone on both success and failure.
			userDialogs.ShowLoading();
			Event updatedEvent = null;
			var canProceed = true;
			try
			{
				if (Event != null && EventContent != null)
				{
					// Select is deferred, so Items reads the current EventContent each time it is
					// enumerated rather than holding a fixed copy.
					Event.Items = EventContent.Select(vm => vm.CollectionItem);
				}

				if (EditMode)
				{
					updatedEvent = await eventService.UpdateEvent(Event);

					// Editing can change visibility, so the post may need creating, updating or
					// deleting.
					await ManageAssociatedCommunityPost(updatedEvent);
				}
				else
				{
					updatedEvent = await eventService.CreateEvent(Event);

					App.Localytics.TagEvent(AnalyticsEventTags.CommunityItem.FinishCreatingEvent);

					// Only public events get a community post on creation; failures there are
					// alerted inside CreateCommunityItemForEvent and do not stop the save.
					if (updatedEvent.Visibility == EventVisibility.Public)
					{
						// Create a community post
						await CreateCommunityItemForEvent(updatedEvent);
					}
				}
				// Skipped whenever the create or update throws, because control jumps to the catch
				// block.
				await eventService.SynchronizeEvent(Event.Guid);
			}
			catch (Exception e)
			{
				userDialogs.HideLoading();
				if (e is NetworkUnreachableException)
				{
					await userDialogs.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.CreateEventDetailsPageErrorCreatingEventTitle);
				}
				else if (e is ContentRejectedException castException)
				{
					// Only rejected content blocks navigation; after a network or other error
					// canProceed stays true, but updatedEvent is still null if the create call
					// itself failed.
					canProceed = false;
					var errorMessage = GenerateObjectionableContentMessage(ContentFilterType.Images, castException.Reason);
					await userDialogs.AlertAsync(errorMessage, StringResources.ObjectionableContentTitle, StringResources.OkButtonText);
				}
				else
				{
					await userDialogs.AlertAsync(StringResources.TryAgainLater, StringResources.CreateEventDetailsPageErrorCreatingEventTitle);
				}
			}
			finally
			{
				userDialogs.HideLoading();
			}

			// Navigate back before showing Event details view page model
			await PopModal();

			// Editing never opens the event view; a successful new event is wrapped and shown as a
			// modal.
			if (canProceed && updatedEvent != null && !EditMode)
			{
				var createdEvent = new FavoriteableItem<Event>(updatedEvent);
				await NavigateToModal<SingleEventViewPageModel>(createdEvent, true);
			}
		}

		void PopulateEventContentItems(IEnumerable<ModelBase> models)
		{
			if (EventContent == null || models == null)
				return;

			// The list is rebuilt from scratch, so repeated population replaces items instead of
			// adding duplicates.
			EventContent.Clear();

			// Reload view model-based content from model content
			foreach (var model in models)
			{
				// The CollectionItem carries the entity type and the model's Guid; this is what
				// CreateEvent later copies onto Event.Items.
				var newItem = new CollectionItemViewModel
				{
					CollectionItem = new CollectionItem
					{
						EntityType = entityTypeProcessorService.GetEntityTypeByModel(model),
						Id = model.Guid
					},
					Model = model
				};
				EventContent.Add(newItem);
			}
		}

		async Task ManageAssociatedCommunityPost(Event updatedEvent)
		{
			// With a post and private visibility the post is deleted and unlinked; with a post and
			// any other visibility it is updated; without a post only a public event gets one; a
			// private event without a post is left as is.
			if (updatedEvent.AssociatedCommunityPostId != null)
			{
				if (updatedEvent.Visibility == EventVisibility.Private)
				{
					// The post id is cleared and stored only when the delete succeeded, so a
					// failed delete keeps the event linked to its post.
					if (await DeleteCommunityItemForEvent(updatedEvent.AssociatedCommunityPostId.ToString()))
					{
						updatedEvent.AssociatedCommunityPostId = null;
						await eventRepository.Upsert(updatedEvent, setLastModifiedDate: false);
					}
				}
				else
				{
					// Update community item
					await UpdateCommunityItemForEvent(updatedEvent);
				}
			}
			else if (updatedEvent.Visibility == EventVisibility.Public)
			{
				// Create community item
				await CreateCommunityItemForEvent(updatedEvent);
			}
		}

		async Task CreateCommunityItemForEvent(Event updatedEvent)
		{
			// The id is generated here so it can be written onto the event once the post exists.
			var communityPostId = Guid.NewGuid();
			var communityPostDto = new CommunityItemDto()
			{
				Id = communityPostId,
				Name = updatedEvent.Name,
				Description = updatedEvent.Description,
				LinkedItem = new CommunityLinkedItemDto
				{
					Id = updatedEvent.Guid,
					EntityType = EntityType.Event
				}
			};

			try
			{
				await communityService.CreateUserCommunityItem(communityPostDto);

				// Assigned only after the service call returns, so a failed create leaves the
				// event with no associated post id.
				updatedEvent.AssociatedCommunityPostId = communityPostId;

				await eventRepository.Upsert(updatedEvent, setLastModifiedDate: false);
			}
			catch(Exception exception)
			{
				// Errors are reported but not rethrown: network failures get a connectivity
				// message, and any other failure is logged and its own message shown.
				if (exception.IsNetworkException())
				{
					await userDialogs.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToCreateCommunityPostForEvent);
				}
				else
				{
					this.Log().Warn(exception, "Failed to create post for public event.");

					await userDialogs.AlertAsync(exception.Message, StringResources.UnableToCreateCommunityPostForEvent);
				}
			}
		}

		/// <summary>
		/// Returns true only when the delete call completes without throwing; every error is
		/// alerted and turns into false.
		/// </summary>
		async Task<bool> DeleteCommunityItemForEvent(string postID)
		{
			try
			{
				await communityService.DeleteCommunityPost(postID);
				return true;
			}
			catch (Exception exception)
			{
				if (exception.IsNetworkException())
				{
					await userDialogs.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToDeleteCommunityPostForEvent);
				}
				else
				{
					this.Log().Warn(exception, "Failed to delete post for public event.");

					await userDialogs.AlertAsync(exception.Message, StringResources.UnableToDeleteCommunityPostForEvent);
				}
			}
			return false;
		}
		async Task UpdateCommunityItemForEvent(Event updatedEvent)
		{
			// Reuses the stored post id and sends the event's last-modified date as the post's
			// modification date.
			var communityPostDto = new CommunityItemDto()
			{
				Id = updatedEvent.AssociatedCommunityPostId,
				Name = updatedEvent.Name,
				Description = updatedEvent.Description,
				LinkedItem = new CommunityLinkedItemDto
				{
					Id = updatedEvent.Guid,
					EntityType = EntityType.Event
				},
				ModificationDate = updatedEvent.LastModifiedDate

			};

			// As with creation, update failures are alerted and swallowed so that saving the event
			// carries on.
			try
			{
				await communityService.UpdateUserCommunityItem(communityPostDto);

			}
			catch (Exception exception)
			{
				if (exception.IsNetworkException())
				{
					await userDialogs.AlertAsync(StringResources.TryAgainWithBetterConnectivity, StringResources.UnableToUpdateCommunityPostForEvent);
				}
				else
				{
					this.Log().Warn(exception, "Failed to update post for public event.");

					await userDialogs.AlertAsync(exception.Message, StringResources.UnableToUpdateCommunityPostForEvent);
				}
			}
		}
	}
}
