/*
 * Observable record of one Bluetooth event: vehicle, firmware, rider, client, timestamp and
 * group-ride flag, each raising PropertyChanged when its value changes.
 */
using System;

namespace DalleVik.Portable.Models;

public class BluetoothEventInfo : ModelBase
{
	private string _vin;
	private bool _isGroupRideOn;
	private string _firmwareVersion;
	/// <summary>
	/// DateTime equality ignores Kind, so the same ticks with a different Kind do not count as a
	/// change.
	/// </summary>
	private DateTime _eventDateTime;
	private string _bluetoothEvent;
	private string _riderId;
	private string _clientId;

	public string Vin
	{
		get => _vin;
		set => SetProperty(ref _vin, value, "Vin");
	}

	public bool IsGroupRideOn
	{
		get => _isGroupRideOn;
		set
		{
			// This setter and the EventDateTime setter compare the value directly and also set
			// IsChanged; the other properties go through SetProperty with an explicit name.
			if (_isGroupRideOn != value)
			{
				_isGroupRideOn = value;
				IsChanged = true;
				RaisePropertyChanged("IsGroupRideOn");
			}
		}
	}

	public string FirmwareVersion
	{
		get => _firmwareVersion;
		set => SetProperty(ref _firmwareVersion, value, "FirmwareVersion");
	}

	public DateTime EventDateTime
	{
		get => _eventDateTime;
		set
		{
			if (_eventDateTime != value)
			{
				_eventDateTime = value;
				IsChanged = true;
				RaisePropertyChanged("EventDateTime");
			}
		}
	}

	public string BluetoothEvent
	{
		get => _bluetoothEvent;
		set => SetProperty(ref _bluetoothEvent, value, "BluetoothEvent");
	}

	public string RiderId
	{
		get => _riderId;
		set => SetProperty(ref _riderId, value, "RiderId");
	}

	public string ClientId
	{
		get => _clientId;
		set => SetProperty(ref _clientId, value, "ClientId");
	}
}
