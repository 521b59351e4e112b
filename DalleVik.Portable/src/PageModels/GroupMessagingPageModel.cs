/*
 * Drives a group ride chat screen. It takes the active group from navigation parameters, reads
 * that group's stored messages from the repository and shows the newest ones. It then keeps the
 * list current either through a work-poller provider in view mode or through event-hub tracker
 * messages otherwise. Two lists work together: groupRideMessages holds every known message for the
 * group sorted newest first, while the bound Messages collection shows a window of them oldest
 * first, which LoadMoreMessages widens backwards in batches. Outgoing text is shown at once,
 * stored and then posted; failures are flagged on the message and retried when it is tapped. Help
 * alerts, both this rider's and those reported for other riders, appear as extra entries in
 * Messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Storage;
using DalleVik.Portable.WorkPoller;
using Splat;
using IParameters = DalleVik.Portable.Models.IParameters;

namespace DalleVik.Portable.PageModels
{
    public class GroupMessagingPageModel : PageModelBase
    {
        private readonly IThreadInvocationHelper threadHelper;
        private readonly IGroupRideService groupRideService;
        private readonly IEventHub eventHub;
        private readonly IRepository<GroupMessage> messageRepository;
        private readonly ILocationService locationService;
        private readonly INavigationService navigationService;
        private readonly IKeyboardService keyboardService;
        private readonly IUserDialogs dialogs;
        private readonly IWorkPoller workPoller;
        /// <summary>
        /// Subscription token returned by the event hub in OnAppearing; OnDisappearing passes it
        /// back to unsubscribe, so it is only set outside view mode.
        /// </summary>
        private object trackerMessagingUpdateSubscriptionToken;
        private object trackerUpdateSubscriptionToken;
        /// <summary>
        /// Every message known for the current group, re-sorted by SentAtSeed newest first after
        /// each change. LoadMoreMessages relies on that order when it pages older messages into
        /// Messages. It is null until OnNavigatingTo has read the repository.
        /// </summary>
        private List<GroupMessage> groupRideMessages;
        /// <summary>
        /// Created once in the constructor. Its Id is used to register it in OnAppearing and
        /// unregister it in OnDisappearing, in view mode only.
        /// </summary>
        private WorkPollProvider groupRideMessagingPollerProvider;

        public WorkPollProvider GroupRideMessagingPollerProvider
        {
            get => groupRideMessagingPollerProvider;
            protected set
            {
                if (Equals(groupRideMessagingPollerProvider, value))
                {
                    return;
                }

                groupRideMessagingPollerProvider = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// nameof yields a key string equal to the constant's own name.
        /// </summary>
        public const string GroupRideMessagingPollerKey = nameof(GroupRideMessagingPollerKey);

        /// <summary>
        /// Number of older messages that LoadMoreMessages adds per call.
        /// </summary>
        private int batchSize = 100;
        /// <summary>
        /// Number of newest stored messages shown when the page is first navigated to.
        /// </summary>
        private int initialbatchSize = 15;
        private bool isModal;
        private bool isViewMode;
        /// <summary>
        /// Bound list shown on screen, ordered oldest first. New and sent messages are appended to
        /// it, and older ones are inserted at index 0.
        /// </summary>
        ObservableCollection<GroupMessage> messages = new ObservableCollection<GroupMessage>();
        /// <summary>
        /// Help alerts built from tracker alert updates, used so that the same rider's active alert
        /// is not shown twice.
        /// </summary>
        List<GroupMessage> helpAlertGroupMessages = new List<GroupMessage>();
        private Group group;
        /// <summary>
        /// Colour given to this rider's own sent messages and alerts; it falls back to Blue when no
        /// local status is available.
        /// </summary>
        EntityColor yourColor;
        /// <summary>
        /// Taken from the local group ride status and used to find this rider's own alerts in
        /// Messages.
        /// </summary>
        private string riderId;
        private string emptyMessage;
        private string activeMessage;
        private bool isHelpAlertActivated;
        private CommandEx loadMoreMessagesCommand;
        private CommandEx sendMessageCommand;
        private CommandEx backCommand;
        private CommandEx helpAlertCommand;
        private CommandEx<GroupMessage> messageTappedCommand;

        public bool IsModal
        {
            get => isModal;
            set
            {
                if (isModal == value)
                {
                    return;
                }

                isModal = value;
                RaisePropertyChanged();
            }
        }

        public bool IsViewMode
        {
            get => isViewMode;
            set
            {
                if (isViewMode == value)
                {
                    return;
                }

                isViewMode = value;
                RaisePropertyChanged();
            }
        }

        public Group Group
        {
            get => group;
            set
            {
                if (Equals(group, value))
                {
                    return;
                }

                group = value;
                RaisePropertyChanged();
            }
        }

        public EntityColor YourColor
        {
            get => yourColor;
            set
            {
                if (yourColor == value)
                {
                    return;
                }

                yourColor = value;
                RaisePropertyChanged();
            }
        }

        public string RiderId
        {
            get => riderId;
            set
            {
                if (string.Equals(riderId, value, StringComparison.Ordinal))
                {
                    return;
                }

                riderId = value;
                RaisePropertyChanged();
            }
        }

        public string EmptyMessage
        {
            get => emptyMessage;
            set
            {
                if (string.Equals(emptyMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                emptyMessage = value;
                RaisePropertyChanged();
            }
        }


        public string ActiveMessage
        {
            get => activeMessage;
            set
            {
                if (string.Equals(activeMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                activeMessage = value;
                RaisePropertyChanged();
            }
        }

        public bool IsHelpAlertActivated
        {
            get => isHelpAlertActivated;
            set
            {
                if (isHelpAlertActivated == value)
                {
                    return;
                }

                isHelpAlertActivated = value;
                RaisePropertyChanged();
            }
        }

        public CommandEx LoadMoreMessagesCommand
        {
            get => loadMoreMessagesCommand;
            set
            {
                if (Equals(loadMoreMessagesCommand, value))
                {
                    return;
                }

                loadMoreMessagesCommand = value;
                RaisePropertyChanged();
            }
        }

        public CommandEx SendMessageCommand
        {
            get => sendMessageCommand;
            set
            {
                if (Equals(sendMessageCommand, value))
                {
                    return;
                }

                sendMessageCommand = value;
                RaisePropertyChanged();
            }
        }

        public CommandEx BackCommand
        {
            get => backCommand;
            set
            {
                if (Equals(backCommand, value))
                {
                    return;
                }

                backCommand = value;
                RaisePropertyChanged();
            }
        }

        public CommandEx HelpAlertCommand
        {
            get => helpAlertCommand;
            set
            {
                if (Equals(helpAlertCommand, value))
                {
                    return;
                }

                helpAlertCommand = value;
                RaisePropertyChanged();
            }
        }

        public CommandEx<GroupMessage> MessageTappedCommand
        {
            get => messageTappedCommand;
            set
            {
                if (Equals(MessageTappedCommand, value))
                {
                    return;
                }

                messageTappedCommand = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<GroupMessage> Messages
        {
            get => messages;
            set
            {
                if (Equals(Messages, value))
                {
                    return;
                }

                messages = value;
                RaisePropertyChanged();
            }
        }

        public List<GroupMessage> HelpAlertGroupMessages
        {
            get => helpAlertGroupMessages;
            set
            {
                if (Equals(HelpAlertGroupMessages, value))
                {
                    return;
                }

                helpAlertGroupMessages = value;
                RaisePropertyChanged();
            }
        }

        public GroupMessagingPageModel(
            IThreadInvocationHelper threadHelper,
            IGroupRideService groupRideService,
            IEventHub eventHub,
            IRepository<GroupMessage> messageRepository,
            ILocationService locationService,
            INavigationService navigationService,
            IKeyboardService keyboardService,
            IUserDialogs dialogs,
            IWorkPoller workPoller)
        {
            this.threadHelper = threadHelper;
            this.groupRideService = groupRideService;
            this.eventHub = eventHub;
            this.messageRepository = messageRepository;
            this.locationService = locationService;
            this.navigationService = navigationService;
            this.keyboardService = keyboardService;
            this.dialogs = dialogs;
            this.workPoller = workPoller;

            // BackCommand closes the page only when it was presented modally. SendMessageCommand
            // reads ActiveMessage when it executes, not when the command is built.
            BackCommand = new CommandEx(PopModal);
            SendMessageCommand = new CommandEx(() => SendMessage(ActiveMessage));
            HelpAlertCommand = new CommandEx(OnHelpAlertTapped);
            MessageTappedCommand = new CommandEx<GroupMessage>(OnMessageTapped);
            LoadMoreMessagesCommand = new CommandEx(LoadMoreMessages);

            // The poller will call GetMessages, and the four PollerAppStateValue flags are
            // combined as given. The provider is only registered later, in OnAppearing when in
            // view mode.
            GroupRideMessagingPollerProvider = new WorkPollProvider(
                GroupRideMessagingPollerKey,
                GetMessages,
                PollerAppStateValue.AppFocused |
                PollerAppStateValue.AppPaused |
                PollerAppStateValue.UserAuthenticated |
                PollerAppStateValue.HasNetworkConnectivity);
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // Navigation must supply INavigationParameters with an ActiveGroup entry. If either is
            // missing, MissingNavParamException is thrown before any property is changed.
            IParameters parameters =
                (parameter as INavigationParameters) ?? throw new MissingNavParamException(
                    $"{GetType().Name}: Expected INavigationParameters navigation parameters");

            if (!parameters.TryGetValue("ActiveGroup", out Group group))
            {
                throw new MissingNavParamException($"{GetType().Name}: Expected ActiveGroup navigation parameter");
            }

            // IsViewMode and IsPresentedModally are optional; when absent, the current property
            // values are kept.
            if (parameters.TryGetValue("IsViewMode", out bool isViewMode))
            {
                IsViewMode = isViewMode;
            }

            if (parameters.TryGetValue("IsPresentedModally", out bool isPresentedModally))
            {
                IsModal = isPresentedModally;
            }

            Group = group;
            // The group's name is formatted into the text shown when there are no messages.
            EmptyMessage = string.Format(StringResources.GroupMessagingEmptyMessage, group.Name);

            // Without a local status, RiderId stays null and YourColor falls back to Blue.
            var groupRideStatus = await groupRideService.GetLocalUpdate();
            RiderId = groupRideStatus?.RiderId;
            EntityColor? color = groupRideStatus?.Color;
            YourColor = color ?? EntityColor.Blue;

            var requestMessage = await messageRepository.GetAll();

            // Only this group's messages are kept, sorted newest first to set up the order that
            // LoadMoreMessages and UpdateMessages maintain.
            groupRideMessages = requestMessage.Where(a => a.GroupId == group.Id).OrderByDescending(a => a.SentAtSeed)
                .ToList();

            if (groupRideMessages?.Any() == true)
            {
                // Takes the initialbatchSize (15) newest messages and reorders them oldest first
                // for display. With 40 stored messages, the 15 newest are shown and 25 remain for
                // LoadMoreMessages. AddRange appends to whatever Messages already holds.
                var firstFiveMessages = groupRideMessages.Take(initialbatchSize).ToList().OrderBy(a => a.SentAtSeed)
                    .ToList();
                Messages.AddRange(firstFiveMessages);
            }
        }

        public override async Task OnAppearing()
        {
            // The help alert state is read from the service each time the page appears.
            IsHelpAlertActivated = await groupRideService.IsHelpAlertActivated();

            // View mode fetches messages by polling; otherwise updates arrive as event-hub
            // messages. A polling registration failure is only logged, so the rest of OnAppearing
            // still runs.
            if (IsViewMode)
            {
                try
                {
                    UpdateGroupMessagesPolling();
                }
                catch (Exception e)
                {
                    LogHost.Log(this).Error(e, "UpdateGroupMessagesPolling Failed to pull group ride messages");
                }
            }
            else
            {
                trackerMessagingUpdateSubscriptionToken =
                    this.eventHub.SubscribeOnUiThread<TrackerGroupRoomUpdateMessage>(TrackerUpdated);

                trackerUpdateSubscriptionToken =
                    this.eventHub.SubscribeOnUiThread<TrackerGroupAlertMessage>(TrackerAlertUpdate);
            }

            // StartGroupRide receives a predicate that returns true here and false in
            // OnDisappearing.
            await this.groupRideService.StartGroupRide(() => true);
            this.keyboardService.StartListening();
        }

        public override async Task OnDisappearing()
        {
            // Must see the same IsViewMode value as the matching OnAppearing, because it undoes
            // whichever of polling or subscriptions was set up there.
            if (IsViewMode)
            {
                await workPoller.UnregisterWorkPollProvider(GroupRideMessagingPollerProvider.Id);
            }
            else
            {
                this.eventHub.Unsubscribe<TrackerGroupRoomUpdateMessage>(trackerMessagingUpdateSubscriptionToken);
                this.eventHub.Unsubscribe<TrackerGroupAlertMessage>(trackerUpdateSubscriptionToken);
            }

            await this.groupRideService.StartGroupRide(() => false);
            this.keyboardService.StopListening();
        }

        public async Task PopModal()
        {
            // When the page is not modal, the call does nothing.
            if (IsModal)
            {
                await this.navigationService.PopModal();
            }
        }

        public override async Task OnNavigatingBackTo(object parameter)
        {
            // Acts only when the returning navigation carries an IsHelpAlertActivated flag: true
            // sends a help alert and false cancels one.
            if (parameter is INavigationParameters parameters && parameters.TryGetValue("IsHelpAlertActivated",
                out bool isHelpAlertActivated))
            {
                if (isHelpAlertActivated)
                {
                    await ActivateHelpAlert();
                }
                else
                {
                    await CancelHelpAlert();
                }
            }
        }

        public async Task SendMessage(string message)
        {
            // Null or empty text is ignored; whitespace-only text is still sent.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            var groupMessage = new GroupMessage
            {
                MessageId = Guid.NewGuid(),
                GroupId = this.Group.Id,
                MessageSegments = new List<string> {message},
                SentAt = DateTime.Now,
                Sender = new GroupMessageSender() {Handle = StringResources.GroupMessagingSenderYou, EntityColor = YourColor},
                SentByMe = true
            };
            // The message joins the full history, which is re-sorted to stay newest first. It is
            // appended to the bottom of the shown list before any network work, so it appears at
            // once.
            groupRideMessages.Add(groupMessage);
            groupRideMessages = groupRideMessages.OrderByDescending(a => a.SentAtSeed).ToList();
            Messages.Add(groupMessage);
            ActiveMessage = null;
            // The current location is attached after the message is shown but before it is stored
            // and posted.
            var locationDetail = this.locationService.GetCurrentLocation();
            groupMessage.Latitude = locationDetail.Latitude;
            groupMessage.Longitude = locationDetail.Longitude;

            // Stored locally first, then posted. If the service reports failure, PostMessage marks
            // the message as not sent, but the stored copy still exists.
            await this.messageRepository.Upsert(groupMessage);
            await PostMessage(groupMessage);
        }

        public async Task ActivateHelpAlert()
        {
            // Local state and the shown alert change only after the service confirms the alert;
            // otherwise only an error dialog is shown.
            var isSent = await PostHelpAlert(true);
            if (isSent)
            {
                IsHelpAlertActivated = true;
                var alert = CreateHelpAlertMessage(true, RiderId, YourColor, StringResources.GroupMessagingSenderYou, true);
                Messages.Add(alert);
            }
            else
            {
                await dialogs.AlertAsync(string.Empty, StringResources.ErrorSendingHelpAlertText,
                    StringResources.OkButtonText);
            }
        }

        public async  Task CancelHelpAlert()
        {
            var isSent = await PostHelpAlert(false);
            if (isSent)
            {
                IsHelpAlertActivated = false;
                var canceledAlert = CreateHelpAlertMessage(false, RiderId, YourColor, StringResources.GroupMessagingSenderYou, true);
                // Finds the first still-active help alert from this rider in the shown list. Its
                // flags are changed on the main thread so the bound item updates in place, and the
                // cancel message is appended after that.
                var updateMessage = Messages?.FirstOrDefault(alert => alert.Sender?.RiderId == RiderId && alert.IsHelpAlert && alert.IsHelpAlertCanceled == false);
                if (updateMessage != null)
                {

                    await this.threadHelper.InvokeOnMainThreadAsync(() =>
                    {
                        updateMessage.SentByMe = true;
                        updateMessage.IsHelpAlert = false;
                        updateMessage.IsHelpAlertCanceled = true;
                    });
                }

                Messages?.Add(canceledAlert);
            }
            else
            {
                await dialogs.AlertAsync(string.Empty, StringResources.ErrorCancelingAlertText,
                    StringResources.OkButtonText);
            }
        }

        public async Task OnHelpAlertTapped()
        {
            // IsSendingHelpAlert is false when an alert is already active and true otherwise.
            if (IsHelpAlertActivated)
            {
                var param = new NavigationParameters
                {
                    {"IsSendingHelpAlert", false}
                };

                await this.navigationService.NavigateToPopup<ShowAlertPopUpPageModel>(param);
            }
            else
            {
                var param = new NavigationParameters
                {
                    {"IsSendingHelpAlert", true}
                };
                await this.navigationService.NavigateToPopup<ShowAlertPopUpPageModel>(param);
            }
        }

        /// <summary>
        /// Handles event-hub alert updates subscribed in OnAppearing outside view mode. For each
        /// listed rider in help alert, one alert message is added unless HelpAlertGroupMessages
        /// already holds an active, uncanceled alert for that rider, so repeated updates do not
        /// duplicate it.
        /// </summary>
        public void TrackerAlertUpdate(TrackerGroupAlertMessage trackerGroupAlertMessage)
        {
            if (trackerGroupAlertMessage.GroupRideAlertIds != null)
            {
                foreach (var rider in trackerGroupAlertMessage.GroupRideAlertIds)
                {
                    if (rider.IsInHelpAlert)
                    {
                        // The message is built before the duplicate check and is dropped if the
                        // check finds one.
                        var message = CreateHelpAlertMessage(true, rider.RiderId, rider.RiderColor, rider.RiderName);

                        if (!HelpAlertGroupMessages.Any(a => a.Sender?.RiderId == rider.RiderId && a.IsHelpAlert && a.IsHelpAlertCanceled == false))
                        {
                            Messages.Add(message);
                            HelpAlertGroupMessages.Add(message);
                        }
                    }
                    else if (HelpAlertGroupMessages.Any(a => a.Sender?.RiderId == rider.RiderId && a.IsHelpAlert != rider.IsInHelpAlert && a.IsHelpAlertCanceled == false))
                    {
                        // Reached when the rider is no longer in help alert but an active,
                        // uncanceled alert for them is recorded. The first matching shown alert is
                        // flipped to canceled in place, and a cancel message is appended.
                        var message = CreateHelpAlertMessage(false, rider.RiderId, rider.RiderColor, rider.RiderName);
                        var lastMessageBeforeCanceled = Messages.FirstOrDefault(alert => alert.Sender?.RiderId == rider.RiderId && alert.IsHelpAlert && alert.IsHelpAlertCanceled == false);

                        if (lastMessageBeforeCanceled != null)
                        {
                            lastMessageBeforeCanceled.SentByMe = false;
                            lastMessageBeforeCanceled.IsHelpAlert = false;
                            lastMessageBeforeCanceled.IsHelpAlertCanceled = true;
                        }

                        var messageAlertSent = HelpAlertGroupMessages.FirstOrDefault(a => a.Sender?.RiderId == rider.RiderId && a.IsHelpAlert == false && a.IsHelpAlertCanceled == false);
                        if (messageAlertSent != null)
                        {
                            HelpAlertGroupMessages.Remove(messageAlertSent);
                        }

                        Messages.Add(message);
                    }
                }
            }
        }

        private void LoadMoreMessages()
        {
            // Since groupRideMessages is newest first and Messages holds its newest entries,
            // skipping Messages.Count gives the next older ones. Each is inserted at index 0, so
            // the oldest ends on top. For example, with 40 stored and 15 shown, the remaining 25
            // are inserted one by one, newest of them first, leaving all 40 oldest first. The
            // method returns early when the counts are equal.
            if (groupRideMessages != null && Messages != null)
            {
                if (Messages.Count == groupRideMessages.Count)
                {
                    return;
                }

                var loadMoreMessages = groupRideMessages.Skip(Messages.Count).Take(batchSize);
                foreach (var item in loadMoreMessages)
                {
                    Messages.Insert(0, item);
                }
            }
        }

        /// <summary>
        /// Builds a help alert or cancel message for the current Group, so Group must already be
        /// set. IsHelpAlertCanceled is always the inverse of IsHelpAlert, and a null handle is
        /// shown as the "you" sender text.
        /// </summary>
        public GroupMessage CreateHelpAlertMessage(bool isInHelpAlert, string id, EntityColor color = EntityColor.Blue,
            string handle = null, bool sentByMe = false)
        {
            var alertText = isInHelpAlert
                ? StringResources.GroupMessagingHelpAlert
                : StringResources.GroupMessagingCanceledHelpAlert;
            return new GroupMessage
            {
                MessageId = Guid.NewGuid(),
                GroupId = this.Group.Id,
                MessageSegments = new List<string>{alertText},
                SentAt = DateTime.Now,
                Sender = new GroupMessageSender() {RiderId = id, Handle = handle ?? StringResources.GroupMessagingSenderYou, EntityColor = color},
                SentByMe = sentByMe,
                IsHelpAlert =  isInHelpAlert,
                IsHelpAlertCanceled = !isInHelpAlert
            };
        }

        private async Task<bool> PostHelpAlert(bool status)
        {
            // Returns whatever the service reports about whether the alert was sent.
            return await this.groupRideService.SendHelpAlert(status);
        }


        public async Task PostMessage(GroupMessage message)
        {
            // A message already in error is being retried, so its status text is switched to the
            // sending text first.
            if (message.IsInErrorState)
            {
                await this.threadHelper.InvokeOnMainThreadAsync(() =>
                    message.ErrorStateMessage = StringResources.GroupMessagingSending);
            }

            var isSuccessful = await groupRideService.SendGroupMessage(message);

            // A retried message that now succeeds is cleared and moved to the end of Messages by
            // removing and re-adding it. With 10 shown and the message at index 3, it ends at
            // index 9. A first-time success changes nothing here.
            if (message.IsInErrorState && isSuccessful)
            {
                await this.threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    message.IsInErrorState = false;
                    message.ErrorStateMessage = string.Empty;
                    this.Messages.Remove(message);
                    this.Messages.Add(message);
                });
            }
            else if (isSuccessful == false)
            {
                // Any failure, on a first send or a retry, marks the message as not sent;
                // OnMessageTapped uses that flag to allow a retry.
                await this.threadHelper.InvokeOnMainThreadAsync(() =>
                {
                    message.ErrorStateMessage = StringResources.GroupMessagingNotSent;
                    message.IsInErrorState = true;
                });
            }
        }

        public void OnMessageTapped(GroupMessage message)
        {
            // Only the user's own messages in error are re-posted. The post runs on a background
            // thread and is not awaited by the tap.
            if (message.SentByMe && message.IsInErrorState)
            {
                this.threadHelper.InvokeOnBackgroundThread(async () =>
                {
                    await PostMessage(message);
                }).Forget();
            }
        }

        public void UpdateGroupMessagesPolling()
        {
            // Registers at Active frequency only when not already registered, so repeated
            // OnAppearing calls do not add the provider twice.
            if (workPoller.HasRegisteredWorkFor(PollerFrequencyValue.Active, GroupRideMessagingPollerProvider.Id) == false)
            {
                workPoller.RegisterWorkPollProvider(GroupRideMessagingPollerProvider, PollerFrequencyValue.Active, false);
            }
        }

        /// <summary>
        /// Poller callback. It does nothing until a Group is set, and it logs any exception as a
        /// warning instead of passing it to the poller.
        /// </summary>
        public async Task GetMessages()
        {
            try
            {
                if (Group == null)
                {
                    return;
                }
                var groupMessageRoom = await this.groupRideService.GetGroupMessages(Group.Id);
                await UpdateMessages(groupMessageRoom);
            }
            catch (Exception e)
            {
                this.Log().Warn($"Failed to get Group Ride Messages. Message:{e}");
            }
        }

        /// <summary>
        /// Uses only the room for the current group. When none matches, UpdateMessages receives
        /// null and does nothing. Because the handler is async void, the event hub cannot observe
        /// its awaited work.
        /// </summary>
        private async void TrackerUpdated(TrackerGroupRoomUpdateMessage trackerUpdate)
        {
            var messageRoom = trackerUpdate.UpdatedRooms.FirstOrDefault(a => a.GroupId == this.Group.Id);
            await UpdateMessages(messageRoom);
        }

        private async Task UpdateMessages(GroupMessageRoom groupMessageRoom)
        {
            // A null room, or one with no received messages, is ignored.
            if (groupMessageRoom != null && groupMessageRoom.LastReceivedMessages.Any())
            {
                var newMessages = 0;
                var newgroupMessages = new List<GroupMessage>();

                // Walks received messages oldest first and keeps those whose MessageId is not yet
                // shown. These also join groupRideMessages unless they are already there.
                foreach(var message in groupMessageRoom.LastReceivedMessages.OrderBy(a => a.SentAtSeed))
                {
                    if (this.Messages.Any(a => a.MessageId == message.MessageId) == false)
                    {
                        newgroupMessages.Add(message);
                        if (groupRideMessages.Any(gm => gm.MessageId == message.MessageId) == false)
                        {
                            
                            groupRideMessages.Add(message);
                        }
                        
                        newMessages++;
                    }
                    
                }
                // Only when something new arrived is the history re-sorted newest first and the
                // new messages appended oldest first on the main thread. For example, if the room
                // holds A, B and C by ascending SentAtSeed and B is already shown, A and then C
                // are appended to the end of Messages.
                if(newMessages >0)
                {
                    groupRideMessages = groupRideMessages.OrderByDescending(a => a.SentAtSeed).ToList();
                    await this.threadHelper.InvokeOnMainThreadAsync(() =>
                    {
                        foreach (var item in newgroupMessages.OrderBy(a => a.SentAtSeed))
                        {
                            Messages.Add(item);
                        }
                    });
                }
            }
        }
    }
}
