/*
 * Presents a named list of notification settings as one bindable group. The group is itself the
 * list, so a grouped list view can bind to its items directly, while group-level switches raise
 * PropertyChanged. The constructor derives the email and app switches from the settings it
 * receives, and then derives the group switch from those two. Every setter ignores values equal to
 * the current one, so the event fires only on a real change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Because the base class is List, change notification is implemented here directly; adding or
    /// removing items raises no event from this class.
    /// </summary>
    public class NotificationPreferencesGroup : List<NotificationSettingModel>, INotifyPropertyChanged
    {
        private bool _groupEnabled = true;
        private string _groupName;
        private bool _emailNotificationsEnabled;
        private bool _appNotificationsEnabled;
        private bool _isRequired;
        private string _automationId;

        /// <summary>
        /// The base List constructor copies the given settings, so later changes to the passed list
        /// do not appear here; a null list throws ArgumentNullException before any property is set.
        /// </summary>
        public NotificationPreferencesGroup(string groupName, List<NotificationSettingModel> notificationSettings, bool isRequired = false, bool isFreshNotificationPreference = false) : base(notificationSettings)
        {
            GroupName = groupName;
            IsRequired = isRequired;
            // Email is on when the group is fresh or when at least one setting has Email set; for
            // example, settings with false, true, false give true, and an empty list gives false
            // unless fresh.
            EmailNotificationsEnabled = isFreshNotificationPreference || notificationSettings.Any(x => x.Preferences.Email);
            // App notifications count as on when any setting has AppDisabled false, so this test
            // is the inverse of the Email check.
            AppNotificationsEnabled = isFreshNotificationPreference || notificationSettings.Any(x => x.Preferences.AppDisabled == false);
            // The group is on if either channel is on, and off only when both are false.
            GroupEnabled = EmailNotificationsEnabled || AppNotificationsEnabled;
        }

        public string GroupName
        {
            get => _groupName;
            private set
            {
                if (string.Equals(_groupName, value, StringComparison.Ordinal)) return;
                _groupName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GroupName)));
            }
        }

        public bool GroupEnabled
        {
            get => _groupEnabled;
            set
            {
                if (_groupEnabled == value) return;
                _groupEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GroupEnabled)));
            }
        }

        public bool EmailNotificationsEnabled
        {
            get => _emailNotificationsEnabled;
            set
            {
                if (_emailNotificationsEnabled == value) return;
                _emailNotificationsEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EmailNotificationsEnabled)));
            }
        }

        public bool AppNotificationsEnabled
        {
            get => _appNotificationsEnabled;
            set
            {
                if (_appNotificationsEnabled == value) return;
                _appNotificationsEnabled = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AppNotificationsEnabled)));
            }
        }

        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                if (_isRequired == value) return;
                _isRequired = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRequired)));
            }
        }

        public string AutomationId
        {
            get => _automationId;
            set
            {
                if (string.Equals(_automationId, value, StringComparison.Ordinal)) return;
                _automationId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AutomationId)));
            }
        }

        /// <summary>
        /// Targeting the backing field keeps subscriber delegates out of binary serialization of
        /// the group.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the handler to a local first means a subscriber removed on another thread
            // between the null check and the call cannot cause a null reference.
            var propertyChangedEvent = PropertyChanged;
            propertyChangedEvent?.Invoke(this, eventArgs);
        }
    }
}
