/*
 * Holds an identifier plus string and numeric attribute dictionaries for a map feature, and
 * reports changes through INotifyPropertyChanged. Subclasses build the identifier from an entity
 * id and an optional part id, which also records the bare entity id in the string attributes.
 * Editing a dictionary in place raises no event, so RefreshAttributes announces both dictionaries
 * as changed afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DalleVik.Portable.Map.Mapbox
{
    public abstract class MapFeature : INotifyPropertyChanged
    {
        /// <summary>
        /// Key under which SetCompoundIdentifier stores the bare entity id, so it stays readable
        /// after a part id has been appended to FeatureId.
        /// </summary>
        public const string EntityIdField = "id";

        private string _featureId;
        private Dictionary<string, string> _stringAttributes = new Dictionary<string, string>(1);
        private Dictionary<string, double> _numberAttributes = new Dictionary<string, double>(1);

        public event PropertyChangedEventHandler PropertyChanged;

        public string FeatureId
        {
            get => _featureId;
            set
            {
                // Ordinal comparison: an identical id raises no PropertyChanged, but ids that
                // differ only in case do.
                if (string.Equals(_featureId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _featureId = value;
                OnPropertyChanged(nameof(FeatureId));
            }
        }

        public Dictionary<string, string> StringAttributes
        {
            get => _stringAttributes;
            private set
            {
                if (Equals(StringAttributes, value))
                    return;
                _stringAttributes = value;
                OnPropertyChanged(nameof(StringAttributes));
            }
        }

        public Dictionary<string, double> NumberAttributes
        {
            get => _numberAttributes;
            private set
            {
                if (Equals(NumberAttributes, value))
                    return;
                _numberAttributes = value;
                OnPropertyChanged(nameof(NumberAttributes));
            }
        }

        /// <summary>
        /// Announces both dictionaries even if only one was edited, because in-place writes such as
        /// the one in SetCompoundIdentifier notify nobody.
        /// </summary>
        public void RefreshAttributes()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StringAttributes)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NumberAttributes)));
        }

        public static string GetCompoundIdentifier(string entityId, string partId)
        {
            // Plain concatenation with no separator: ("ride", "7") gives "ride7", and a null part
            // returns the entity id unchanged. This means ("ab", "c") and ("a", "bc") both yield
            // "abc".
            return partId == null ? entityId : entityId + partId;
        }

        protected void SetCompoundIdentifier(string entityId, string partId)
        {
            // FeatureId's change event fires before the id attribute is written, so a handler that
            // reads StringAttributes at that point still sees the previous entity id.
            FeatureId = GetCompoundIdentifier(entityId: entityId, partId: partId);
            StringAttributes[MapFeature.EntityIdField] = entityId;
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
