/*
 * Observable message with a contact id, type, text, location, vehicle, sender, and dispatch and
 * trigger dates, plus plain types for coordinates, paged message lists and search results.
 * Hand-written setters compare values, set IsChanged and raise PropertyChanged. Type also notifies
 * IsCheckIn, and the vehicle's model and colour notify VehicleDescription. Cloning through the
 * interface is a JSON round trip.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models;

public class CheckInMessage: ModelBase, ICloneable<CheckInMessage>
{
	private DateTime? _modificationDate;
	private Guid _contactId;
	private string _type;
	private string _message;
	private CheckInMessageLocation _location;
	private CheckInMessageVehicle _vehicle;
	private CheckInMessageSender _sender;
	private DateTime? _dispatchedDate;
	private DateTime? _triggerDate;
	/// <summary>
	/// The field defaults to true, so a new message allows the anonymous override until it is set
	/// otherwise.
	/// </summary>
	private bool _allowAnonymousOverride = true;

	public DateTime? ModificationDate
	{
		get => _modificationDate;
		set
		{
			if (!Equals(this._modificationDate, value))
			{
				this._modificationDate = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(ModificationDate));
			}
		}
	}

	public Guid ContactId
	{
		get => _contactId;
		set
		{
			if (_contactId != value)
			{
				_contactId = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(ContactId));
			}
		}
	}

	public string Type
	{
		get => _type;
		set
		{
			// string.Equals is ordinal here, so a change in letter case counts as a change.
			if (!string.Equals(_type, value))
			{
				_type = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(IsCheckIn));
				RaisePropertyChanged(nameof(Type));
			}
		}
	}

	public string Message
	{
		get => _message;
		set
		{
			if (!string.Equals(_message, value))
			{
				_message = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(Message));
			}
		}
	}

	public CheckInMessageLocation Location
	{
		get => _location;
		set
		{
			// Location and Sender are compared by reference, so edits made inside the current
			// object do not raise a change for them.
			if (!Equals(this._location, value))
			{
				this._location = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(Location));
			}
		}
	}

	public CheckInMessageVehicle Vehicle
	{
		get => _vehicle;
		set
		{
			if (!Equals(this._vehicle, value))
			{
				this._vehicle = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(Vehicle));
			}
		}
	}

	public CheckInMessageSender Sender
	{
		get => _sender;
		set
		{
			if (!Equals(this._sender, value))
			{
				this._sender = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(Sender));
			}
		}
	}

	public DateTime? DispatchedDate
	{
		get => _dispatchedDate;
		set
		{
			if (!Equals(this._dispatchedDate, value))
			{
				this._dispatchedDate = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(DispatchedDate));
			}
		}
	}

	public DateTime? TriggerDate
	{
		get => _triggerDate;
		set
		{
			if (!Equals(this._triggerDate, value))
			{
				this._triggerDate = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(TriggerDate));
			}
		}
	}

	public bool AllowAsAynonymousOverride
	{
		get => _allowAnonymousOverride;
		set
		{
			if(_allowAnonymousOverride != value)
			{
				_allowAnonymousOverride = value;
				IsChanged = true;
                RaisePropertyChanged(nameof(AllowAsAynonymousOverride));
            }
		}
	}


	public bool IsCheckIn
	{
		get
		{
			// This is an exact, case-sensitive comparison; any other Type, including null, is not
			// a check-in.
			if (Type == "CheckIn")
			{
				return true;
			}

			return false;
		}
	}


    public void PopulateClone(CheckInMessage clone)
	{

	}

	CheckInMessage ICloneable<CheckInMessage>.Clone()
	{
		// A JSON round trip gives new Location, Vehicle and Sender objects rather than shared
		// ones.
		return JsonConvert.DeserializeObject<CheckInMessage>(JsonConvert.SerializeObject(this));
	}
}

public class CheckInMessageLocation
{
	public MessageCoordinates Coordinates { get; set; }
	public string GeoLocation { get; set; }
}

/// <summary>
/// Unlike the other nested message types, the vehicle is observable, so bindings to its fields
/// update when they are edited in place.
/// </summary>
public class CheckInMessageVehicle: ModelBase
{
	private string _vin;
	private string _vehicleModel;
	private string _vehicleColor;
	private string _vehicleYear;

	public string Vin
	{
		get => _vin;
		set => SetProperty(ref _vin, value, "Vin");
	}

	public string VehicleModel
	{
		get => _vehicleModel;
		set
		{
			if (!string.Equals(_vehicleModel, value))
			{
				_vehicleModel = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(VehicleDescription));
				RaisePropertyChanged(nameof(VehicleModel));
			}
		}
	}

	public string VehicleColor
	{
		get => _vehicleColor;
		set
		{
			if (!string.Equals(_vehicleColor, value))
			{
				_vehicleColor = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(VehicleDescription));
				RaisePropertyChanged(nameof(VehicleColor));
			}
		}
	}

	public string VehicleYear
	{
		get => _vehicleYear;
		set => SetProperty(ref _vehicleYear, value, "VehicleYear");
	}

	/// <summary>
	/// A null part becomes empty before Trim. A model with no colour keeps a trailing comma, as in
	/// "Touring,", and a colour with no model gives ", Red".
	/// </summary>
	public string VehicleDescription => (VehicleModel + ", " + VehicleColor).Trim();
}

public class MessageCoordinates
{
	public double Latitude { get; set; }
	public double Longitude { get; set; }
	/// <summary>
	/// Longitude comes first: Longitude 10.5 and Latitude 59.9 give "10.5, 59.9" under a culture
	/// that uses a dot for decimals.
	/// </summary>
	public string Location => $"{Longitude}, {Latitude}".Trim();
}

public class MessageRoot
{
	public List<CheckInMessage> Messages { get; set; }
	public int CurrentPage { get; set; }
	public int Pages { get; set; }
	public int PageSize { get; set; }
	public int TotalRecords { get; set; }
}

public class MessageSearchResult
{
	public string Name { get; set; }
	public string ID { get; set; }
	public string Type { get; set; }
	public double Latitude { get; set; }
	public double Longitude { get; set; }
	public string Address { get; set; }
	public string PostalCode { get; set; }
	public string Place { get; set; }
	public string Region { get; set; }
	public string Country { get; set; }
}

public class CheckInMessageSender
{
	public string RiderId { get; set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }
	/// <summary>
	/// Trim removes the separating space when either name is missing, so two null names give an
	/// empty string.
	/// </summary>
	public string FullName => (FirstName + " " + LastName).Trim();
}
