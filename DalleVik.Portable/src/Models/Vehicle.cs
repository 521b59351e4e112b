using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalleVik.Portable.Models
{
	/// <summary>
	/// A rider can own many x CRUD(Vehicle) mapped to a user.
	/// User.Vehicles is stored in user object. 
	/// A vehicle can have 1:Many MaintenanceRecords. 
	/// A MaintenanceRecord can have 1:Many x CRUD(MaintenanceRecordType).
	/// </summary>
	public partial class Vehicle : ModelBase, INotifyPropertyChanged, Synchronizer2.ISynchronizable
	{
		/// <summary>
		/// Every public setter below returns early on an equal value. Otherwise it sets IsChanged
		/// before raising PropertyChanged, so handlers already see the vehicle marked as changed.
		/// </summary>
		string id;
		string name;
		string color;
		string vin;
		string make;
		string model;
		int? modelYear;
		VehicleType? vehicleType;
		Warranty warranty;
		ObservableCollection<MaintenanceRecord> maintenanceRecords;
		string imageKey;
		string previewImageKey;
        List<string> imageUrls;

        /// <summary>
        /// These assignments go through the setters, so a new vehicle starts with IsChanged set to
        /// true. Warranty starts as Warranty.NullWarranty instead of null.
        /// </summary>
        public Vehicle()
        {
            ImageUrls = new List<string>();
            MaintenanceRecords = new ObservableCollection<MaintenanceRecord>();
            Warranty = Warranty.NullWarranty;
        }

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public string Id
        {
			get { return id; }
            set
            {
                if (string.Equals(id, value))
                    return;

				id = value;
                IsChanged = true;
                OnPropertyChanged("Id");
            }
        }			

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return name; }
            set
            {
                if (string.Equals(name, value))
                    return;

				name = value;
                IsChanged = true;
                OnPropertyChanged("Name");
            }
		}

		/// <summary>
		/// Gets or sets the color.
		/// </summary>
		/// <value>The color.</value>
		public string Color
		{
			get { return color; }
            set
            {
				if (string.Equals(color, value))
                    return;
				
				color = value;
                IsChanged = true;
                OnPropertyChanged("Color");
            }
		}
		/**
		 * @description The VIN of the vehicle.
		 */
		public string Vin
        {
			get { return vin; }
            set
            {
                // The early return compares the raw input with the stored upper-cased value. With
                // "ABC" stored, setting "abc" passes the check, stores "ABC" again, sets IsChanged
                // and raises PropertyChanged.
                if (string.Equals(vin, value))
                    return;

				// ToUpper uses the current culture, so the stored VIN can depend on the device
				// locale. A Turkish culture, for example, maps "i" to a dotted capital I.
				vin = value == null ? null : value.ToUpper();
                IsChanged = true;
                OnPropertyChanged("Vin");
            }
        }

		/// <summary>
		/// Gets or sets the make.
		/// </summary>
		/// <value>The make.</value>
		public string Make
		{
			get { return make; }
            set
            {
                if (string.Equals(make, value))
                    return;
				
				make = value;
                IsChanged = true;
                OnPropertyChanged("Make");
            }
		}

		/// <summary>
		/// Gets or sets the model.
		/// </summary>
		/// <value>The model.</value>
		public string Model
		{
			get { return model; }
            set
            {
                if (string.Equals(model, value))
                    return;
				
				model = value;
                IsChanged = true;
                OnPropertyChanged("Model");
            }
		}

		/// <summary>
		/// Gets or sets the model year.
		/// </summary>
		/// <value>The model year.</value>
		public int? ModelYear
		{
			get { return modelYear; }
            set
            {
                if (modelYear == value)
                    return;
				
				modelYear = value;
                IsChanged = true;
                OnPropertyChanged("ModelYear");
            }
		}

		/// <summary>
		/// Gets or sets the type of the vehicle.
		/// </summary>
		/// <value>The type of the vehicle.</value>
		public VehicleType? VehicleType
		{
			get { return vehicleType; }
            set
            {
                // For the nullable enum, moving between null and any member counts as a change.
                if (vehicleType == value)
                    return;
				
				vehicleType = value;
                IsChanged = true;
                OnPropertyChanged("VehicleType");
            }
		}

		/// <summary>
		/// Gets or sets the warranty for the vehicle. 
		/// </summary>
		/// <value>The warranty.</value>
		public Warranty Warranty
		{
			get { return warranty; }
			set {
				// Only assigning a warranty that compares unequal marks the vehicle changed. Edits
				// made inside the current warranty object are not seen here.
				if(warranty == value)
					return;
			
				warranty = value;
				IsChanged = true;
				OnPropertyChanged("Warranty");
			}
		}

		/// <summary>
		/// Gets or sets the maintenance records.
		/// </summary>
		/// <value>The maintenance records.</value>
		public ObservableCollection<MaintenanceRecord> MaintenanceRecords
		{
			get { return maintenanceRecords; }
            set
            {
                // The comparison is by collection reference. Maintenance records added to or
                // removed from the existing collection do not mark the vehicle changed or raise
                // this event.
                if (maintenanceRecords == value)
                    return;
				
				maintenanceRecords = value;
                IsChanged = true;
                OnPropertyChanged("MaintenanceRecords");
            }
		}

		/// <summary>
		/// Gets or sets the image key.
		/// </summary>
		/// <value>The image key.</value>
		public string ImageKey 
		{ 
			get { return imageKey; }
			set 
			{
				if (string.Equals (imageKey, value))
					return;

				imageKey = value;
				IsChanged = true;
				OnPropertyChanged ("ImageKey");
			}
		}

		/// <summary>
		/// Gets or sets the preview image key.
		/// </summary>
		/// <value>The preview image key.</value>
		public string PreviewImageKey 
		{ 
			get { return previewImageKey; }
			set 
			{
				if (string.Equals (previewImageKey, value))
					return;

				previewImageKey = value;
				IsChanged = true;
				OnPropertyChanged ("PreviewImageKey");
			}
		}

		string displayType;
		public string DisplayType
		{
			get { return displayType; }
			set
			{
				if (string.Equals(displayType, value))
					return;

				displayType = value;
				IsChanged = true;
				OnPropertyChanged("DisplayType");
			}
		}

        /// <summary>
        /// With no access modifier this property is private, so only this class can read or replace
        /// the list. List&lt;string&gt; raises no notifications when its contents are edited.
        /// </summary>
        List<string> ImageUrls
        {
			get { return imageUrls; }
            set
            {
                if (imageUrls == value)
                    return;
				
				imageUrls = value;
                IsChanged = true;
                OnPropertyChanged("ImageUrls");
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
