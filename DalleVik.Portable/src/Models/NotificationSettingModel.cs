/*
 * Holds one notification setting's name, description, type and preferences. Each setter marks the
 * model changed and raises a notification only when the value actually differs. Strings are
 * compared ordinally, so a difference in case alone counts as a change.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class NotificationSettingModel : ModelBase
    {
        private string _settingName;
        private string _description;
        private NotificationTypeEnum _type;
        private NotificationPreferences _preferences;

        public string SettingName 
        {
            get => _settingName;
            set 
            {
                if (string.Equals(_settingName, value, StringComparison.Ordinal)) return;
                _settingName = value;
                // IsChanged is set before the notification, so handlers already see the model as
                // modified.
                IsChanged = true;
                OnPropertyChanged(nameof(SettingName));
            }
        }

        public string Description 
        {
            get => _description;
            set 
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Description));
            }
        }

        public NotificationTypeEnum Type 
        {
            get => _type;
            set 
            {
                if(_type == value) return;
                _type = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Type));
            }
        }
        public NotificationPreferences Preferences 
        {
            get => _preferences;
            set 
            {
                // Uses object Equals, so unless NotificationPreferences overrides it, a new
                // instance with the same values still counts as a change and sets IsChanged.
                if(Equals(_preferences, value)) return;
                _preferences = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Preferences));
            }
        }
    }
}
