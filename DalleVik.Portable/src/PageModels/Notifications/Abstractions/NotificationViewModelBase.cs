/*
 * Holds the bindable state and tap/dismiss behaviour shared by notification list items. The
 * constructor stores the services and entity. InitializeAsync must then be called to copy the
 * entity's fields into change-notifying properties. A tap marks the entity read and logs an
 * analytics event, while a dismiss deletes it. The generic subclass narrows Entity to a concrete
 * notification type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Notifications.Abstractions;

namespace DalleVik.Portable.PageModels.Notifications.Abstractions
{
	public abstract class NotificationViewModelBase : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Title and body start empty rather than null, so bindings show blank text before
        /// InitializeAsync runs.
        /// </summary>
        private string title = String.Empty,
                       body = String.Empty;
        private ICommand tappedCommand, dismissCommand;
        private Guid? id;
        private string riderId;
        private Guid? campaignId;
        private NotificationStatus status;
        private NotificationCampaignType type;
        private string creationDate;
        private string iconSource;
        private NotificationBase entity;

        /// <summary>
        /// Every property here returns early when the value is unchanged, so PropertyChanged fires
        /// only on a real change.
        /// </summary>
        public Guid? Id
        {
            get => id;
            protected set
            {
                if (Id == value)
                {
                    return;
                }

                id = value;
                RaisePropertyChanged();
            }
        }
        public string RiderId
        {
            get => riderId;
            protected set
            {
                if (String.Equals(riderId, value, StringComparison.Ordinal))
                {
                    return;
                }

                riderId = value;
                RaisePropertyChanged();
            }
        }
        public string Title
        {
            get => title;
            set
            {
                if (String.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                RaisePropertyChanged();
            }
        }
        public string Body
        {
            get => body;
            set
            {
                if (String.Equals(body, value, StringComparison.Ordinal))
                {
                    return;
                }

                body = value;
                RaisePropertyChanged();
            }
        }
        public Guid? CampaignId
        {
            get => campaignId;
            protected set
            {
                if (CampaignId == value)
                {
                    return;
                }

                campaignId = value;
                RaisePropertyChanged();
            }
        }
        public NotificationStatus Status
        {
            get => status;
            set
            {
                if (status == value)
                {
                    return;
                }

                status = value;
                RaisePropertyChanged();
            }
        }
        public NotificationCampaignType Type
        {
            get => type;
            protected set
            {
                if (type == value)
                {
                    return;
                }

                type = value;
                RaisePropertyChanged();
            }
        }
        public string CreationDate
        {
            get => creationDate;
            set
            {
                if (String.Equals(creationDate, value, StringComparison.Ordinal))
                {
                    return;
                }

                creationDate = value;
                RaisePropertyChanged();
            }
        }
        public string IconSource
        {
            get => iconSource;
            set
            {
                if (String.Equals(iconSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                iconSource = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each command is created on first access and cached, so repeated reads by bindings return
        /// the same instance.
        /// </summary>
        public ICommand TappedCommand => tappedCommand ?? (tappedCommand = new CommandEx(async () => await OnTappedAsync()));
        public ICommand DismissCommand => dismissCommand ?? (dismissCommand = new CommandEx(async () => await OnDismissAsync()));

        protected NotificationBase Entity
        {
            get => entity;
            set
            {
                // Equals goes through the entity's own equality, so assigning an equal but
                // distinct object neither replaces the field nor raises a notification.
                if (Equals(entity, value))
                {
                    return;
                }

                entity = value;
                RaisePropertyChanged();
            }
        }
        protected ILocalyticsXamarinForms LocalyticsXamarinForms { get; }
        protected INotificationService NotificationService { get; }

        /// <summary>
        /// No argument is null-checked here. A null service surfaces later as an exception on tap,
        /// dismiss or logging.
        /// </summary>
        protected NotificationViewModelBase(ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, NotificationBase entity)
        {
            LocalyticsXamarinForms = localyticsXamarinForms;
            NotificationService = notificationService;
            Entity = entity;
        }

        /// <summary>
        /// Completes synchronously, and a null Entity leaves every property at its current value.
        /// </summary>
        public virtual Task InitializeAsync()
        {
            if (Entity != null)
            {
                Id = Entity.Guid;
                RiderId = Entity.RiderId;
                Title = Entity.Title;
                Body = Entity.Body;
                CampaignId = Entity.CampaignId;
                Status = Entity.NotificationStatus;
                Type = Entity.CampaignType;

                // The event date wins over the creation date. If both are null, CreationDate is
                // not touched and keeps its earlier value.
                if ((Entity.EventDate ?? Entity.CreationDate) is DateTime date)
                {
                    CreationDate = date.ToRelativeDateTime();
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Dispose only drops the entity, so a later tap skips the mark-as-read call but still logs
        /// the analytics event, and a later dismiss does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            Entity = null;
        }

        /// <summary>
        /// The entity is marked read before the tap is logged. If the service call throws, the
        /// event is never tagged.
        /// </summary>
        protected virtual async Task OnTappedAsync()
        {
            if (Entity != null)
            {
                await NotificationService.MarkNotificationAsRead(Entity);
            }

            LogTapEvent();
        }

        /// <summary>
        /// The second argument, true, is forwarded unchanged to DeleteNotification, and a null
        /// Entity makes dismissal a no-op.
        /// </summary>
        protected virtual async Task OnDismissAsync()
        {
            if (Entity != null)
            {
                await NotificationService.DeleteNotification(Entity, true);
            }
        }

        protected void LogTapEvent()
        {
            LocalyticsXamarinForms.TagEvent(AnalyticsEventTags.NotificationsPage.NotificationTapped, CreateLocalyticsTapEventArgs());
        }

        /// <summary>
        /// Subclasses can override this to add analytics attributes. The base reports only the
        /// campaign type taken from Type.
        /// </summary>
        protected virtual IDictionary<string, string> CreateLocalyticsTapEventArgs() => new Dictionary<string, string>()
        {
            { "Campaign Type", Type.ToString() }
        };
    }

	/// <summary>
	/// Narrows the stored entity to the type T so subclasses get typed access without casting.
	/// </summary>
	public abstract class NotificationViewModelBase<T> : NotificationViewModelBase where T : NotificationBase, new()
    {
        protected new T Entity
        {
            // The `as` cast returns null whenever the stored entity is not a T, so typed code then
            // sees no entity at all.
            get => base.Entity as T;
            set
            {
                if (Equals(Entity, value))
                {
                    return;
                }

                // The value is stored through the base property, so the base setter's own equality
                // check and notification also run.
                base.Entity = value;
                RaisePropertyChanged();
            }
        }

        protected NotificationViewModelBase(ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, T entity) : base(localyticsXamarinForms, notificationService, entity)
        {
        }

        /// <summary>
        /// Clears the entity through the typed setter. The effect is the same as the base Dispose,
        /// which is not called.
        /// </summary>
        public override void Dispose()
        {
            Entity = null;
        }
    }
}
