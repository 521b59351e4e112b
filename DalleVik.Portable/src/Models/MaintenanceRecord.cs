using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DalleVik.Portable.Models
{
	/// <summary>
	/// Represents the maintenance record for a vehicle.
	/// </summary>
	public class MaintenanceRecord : ModelBase, INotifyPropertyChanged
	{
		DateTime date;
		string description;
		Time engineTime;
		string location;
		Distance odometer;
		ObservableCollection<MaintenanceRecordType> recordTypes;
		Guid? vehicleId;

		/// <summary>
		/// This assignment goes through the RecordTypes setter. The field starts null, so a freshly
		/// constructed record already has IsChanged set to true.
		/// </summary>
		public MaintenanceRecord()
		{
			RecordTypes = new ObservableCollection<MaintenanceRecordType>();
		}

		/// <summary>
		/// Gets or sets the date.
		/// </summary>
		/// <value>The date.</value>
		public DateTime Date
		{
			get { return date; }
			set
			{
				// DateTime equality compares ticks only and ignores Kind. Changing only the Kind
				// of the same ticks counts as no change and raises nothing.
				if (date == value)
					return;

				date = value;
				// IsChanged is set before the event is raised, so handlers already see the record
				// marked as changed.
				IsChanged = true;
				OnPropertyChanged("Date");
			}
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get { return description; }
			set
			{
				if (string.Equals(description, value))
					return;

				description = value;
				IsChanged = true;
				OnPropertyChanged("Description");
			}
		}

		/// <summary>
		/// Gets or sets the engine time.
		/// </summary>
		/// <value>The engine time.</value>
		public Time EngineTime
		{
			get { return engineTime; }
			set
			{
				if (engineTime == value)
					return;

				engineTime = value;
				IsChanged = true;
				OnPropertyChanged("EngineTime");
			}
		}

		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		/// <value>The location.</value>
		public string Location
		{
			get { return location; }
			set
			{
				if (string.Equals(location, value))
					return;

				location = value;
				IsChanged = true;
				OnPropertyChanged("Location");
			}
		}

		/// <summary>
		/// Gets or sets the odometer.
		/// </summary>
		/// <value>The odometer.</value>
		public Distance Odometer
		{
			get { return odometer; }
			set
			{
				if (odometer == value)
					return;
				
				odometer = value;
				IsChanged = true;
				OnPropertyChanged("Odometer");
			}
		}

		/// <summary>
		/// Gets or sets the type of the maintenance.
		/// </summary>
		/// <value>The type of the maintenance.</value>
		public ObservableCollection<MaintenanceRecordType> RecordTypes
		{
			get { return recordTypes; }
			set
			{
				// The comparison is by collection reference. Adding or removing items in the
				// existing collection sets neither IsChanged nor this event; those edits surface
				// only through the collection's own CollectionChanged.
				if (recordTypes == value)
					return;
				
				recordTypes = value;
				IsChanged = true;
				OnPropertyChanged("RecordTypes");
			}
		}

		/// <summary>
		/// Gets or sets the vehicle identifier.
		/// </summary>
		/// <value>The vehicle identifier.</value>
		public Guid? VehicleId
		{
			get { return vehicleId; }
			set
			{
				// With a nullable Guid, null equals null, but null and Guid.Empty differ, so
				// switching between them counts as a change.
				if (vehicleId == value)
					return;

				vehicleId = value;
				IsChanged = true;
				OnPropertyChanged("VehicleId");
			}
		}

		/// <summary>
		/// Occurs when property changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the property changed event.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		public virtual void OnPropertyChanged(string propertyName)
		{
			var changed = PropertyChanged;
			if (changed != null)
			{
				changed(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
