using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using DalleVik.Portable.Synchronizer2;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Base of the stored and synchronised models: identity (a new Guid, which a stored or received copy replaces), the
    /// create/modify/delete stamps, change tracking and property-change notification.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        Guid guid = Guid.NewGuid();
        string name;
        DateTime? creationDate;
        DateTime? lastModifiedDate;
        DateTime? deletionDate;

        /// <summary>
        /// The user's choice of metric units, read wherever a quantity is shown.
        /// </summary>
        public static bool StaticUseMetricUnits { get; set; }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Guid
        {
            get { return guid; }
            set { SetProperty(ref guid, value); }
        }

        [JsonIgnore]
        public string GuidKey => Guid.ToString();

        public virtual string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public DateTime? CreationDate
        {
            get { return creationDate; }
            set { SetProperty(ref creationDate, value); }
        }

        /// <summary>
        /// Null while a locally created model has not been stamped by the server.
        /// </summary>
        public DateTime? LastModifiedDate
        {
            get { return lastModifiedDate; }
            set { SetProperty(ref lastModifiedDate, value); }
        }

        public DateTime? DeletionDate
        {
            get { return deletionDate; }
            set { SetProperty(ref deletionDate, value); }
        }

        [JsonIgnore]
        public bool IsSoftDeleted => DeletionDate.HasValue;

        [JsonIgnore]
        public virtual bool ExistsOnServer => LastModifiedDate.HasValue;

        public virtual EntityColor? Color { get; set; }

        public virtual bool ShouldShowOnMap { get; set; }

        public string ClientGuidKey { get; set; }

        [JsonIgnore]
        public bool ShouldTemporarilyShowOnMap { get; set; }

        /// <summary>
        /// The name UI tests find the model's view by.
        /// </summary>
        [JsonIgnore]
        public string AutomationId { get; set; }

        /// <summary>
        /// Set by every property change; whoever saves or syncs the model clears it.
        /// </summary>
        [JsonIgnore]
        public bool IsChanged { get; set; }

        public void PopulateWithGeneratedData() => ModelMetaDataAttribute.PopulateWithGeneratedData(GetType(), this);

        /// <summary>
        /// Copies the base state into a clone; derived PopulateClone methods call it last.
        /// </summary>
        public void PopulateClone(ModelBase clone)
        {
            clone.guid = guid;
            clone.name = name;
            clone.creationDate = creationDate;
            clone.lastModifiedDate = lastModifiedDate;
            clone.deletionDate = deletionDate;
            clone.ShouldShowOnMap = ShouldShowOnMap;
            clone.IsChanged = IsChanged;
        }

        /// <summary>
        /// The base rule: the copy modified last wins; a missing remote copy keeps the local one.
        /// </summary>
        public virtual ConflictResult ResolveConflict<T>(T other, out T applicableModel) where T : ModelBase, ISynchronizable
        {
            if (other != null && (other.LastModifiedDate ?? DateTime.MinValue) > (LastModifiedDate ?? DateTime.MinValue))
            {
                applicableModel = other;
                return ConflictResult.Take;
            }

            applicableModel = this as T;
            return ConflictResult.Keep;
        }

        protected bool SetProperty<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TValue>.Default.Equals(field, value))
                return false;

            field = value;
            IsChanged = true;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnChanged([CallerMemberName] string propertyName = null)
        {
            IsChanged = true;
            OnPropertyChanged(propertyName);
        }

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            OnPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);
    }
}
