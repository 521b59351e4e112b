/*
 * Observable model of a remote vehicle operation, holding dates, identifiers, a code, a status and
 * a free-form property bag. Every setter follows one pattern: return early if the new value equals
 * the current one, otherwise store it, set the inherited IsChanged flag and raise PropertyChanged
 * for that property. Nothing in this class sets IsChanged back to false, so once any property
 * changes, the flag stays set.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations
{
    public class RemoteOperation : ModelBase
    {
        private DateTime? _startDate;

        public DateTime? StartDate
        {
            get { return _startDate; }
            set
            {
                // object.Equals on nullable values treats null and null as equal, so assigning
                // null again raises nothing, while any different instant counts as a change.
                if (Equals(StartDate, value))
                {
                    return;
                }

                _startDate = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.StartDate));
            }
        }

        private DateTime? _expirationDate;

        public DateTime? ExpirationDate
        {
            get { return _expirationDate; }
            set
            {
                // Same rule as StartDate: only a different instant, or a switch between null and a
                // value, marks the model changed.
                if (Equals(ExpirationDate, value))
                {
                    return;
                }

                _expirationDate = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.ExpirationDate));
            }
        }

        private string _externalId;

        public string ExternalId
        {
            get { return _externalId; }
            set
            {
                // The comparison is ordinal, so "abc" and "ABC" differ, and a change in case alone
                // marks the model changed and raises the event.
                if (string.Equals(_externalId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _externalId = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.ExternalId));
            }
        }

        private string _externalIdSource;

        public string ExternalIdSource
        {
            get { return _externalIdSource; }
            set
            {
                if (string.Equals(_externalIdSource, value, StringComparison.Ordinal))
                {
                    return;
                }

                _externalIdSource = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.ExternalIdSource));
            }
        }

        private string _vin;

        public string Vin
        {
            get { return _vin; }
            set
            {
                // Comparing against the backing field avoids a second getter call; an assignment
                // of null over null is ignored.
                if (string.Equals(_vin, value, StringComparison.Ordinal))
                {
                    return;
                }

                _vin = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.Vin));
            }
        }

        private string _issuedBy;

        public string IssuedBy
        {
            get { return _issuedBy; }
            set
            {
                if (string.Equals(_issuedBy, value, StringComparison.Ordinal))
                {
                    return;
                }

                _issuedBy = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.IssuedBy));
            }
        }

        private string _code;

        public string Code
        {
            get { return _code; }
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.Code));
            }
        }

        private string _status;

        public string Status
        {
            get { return _status; }
            set
            {
                // Status and FailureReason compare ordinally like the other strings, so only an
                // exact text match suppresses the event.
                if (string.Equals(_status, value, StringComparison.Ordinal))
                {
                    return;
                }

                _status = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.Status));
            }
        }

        private string _failureReason;

        public string FailureReason
        {
            get { return _failureReason; }
            set
            {
                if (string.Equals(_failureReason, value, StringComparison.Ordinal))
                {
                    return;
                }

                _failureReason = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.FailureReason));
            }
        }

        private string _priority;

        public string Priority
        {
            get { return _priority; }

            set
            {
                // The static string.Equals with no comparison argument is also ordinal, so
                // Priority behaves like the other string setters.
                if (string.Equals(_priority, value))
                {
                    return;
                }

                _priority = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.Priority));
            }
        }

        private bool? _enable;

        public bool? Enable
        {
            get { return _enable; }
            set
            {
                // null, true and false are three distinct states, so going from null to false
                // counts as a change.
                if (Equals(Enable, value))
                {
                    return;
                }

                _enable = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.Enable));
            }
        }

        private IDictionary<string, object> _properties;

        public IDictionary<string, object> Properties
        {
            get { return _properties; }
            set
            {
                // For dictionaries that do not override Equals, such as Dictionary, equality is by
                // reference. Assigning a new dictionary with identical entries still counts as a
                // change, while adding or removing entries in the current one raises nothing.
                if (Equals(Properties, value))
                {
                    return;
                }

                _properties = value;
                IsChanged = true;
                this.RaisePropertyChanged(nameof(RemoteOperation.Properties));
            }
        }
    }
}
