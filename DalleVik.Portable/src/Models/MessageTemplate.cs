/*
 * Observable message template with a type, text, selection flag and modification date.
 * TypeDisplayText maps the type to one of two titles, and the Type setter notifies it too. Cloning
 * through the interface is a JSON round trip.
 */
using System;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models;

public class MessageTemplate: ModelBase, ICloneable<MessageTemplate>
{
	private string _type;
	private string _text;
	private bool _selected;
	private DateTime? _modificationDate;

	public string Type
	{
		get => _type;
		set
		{
			if (!String.Equals(this._type, value))
			{
				this._type = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(TypeDisplayText));
				RaisePropertyChanged(nameof(Type));
			}
		}
	}

	public string Text
	{
		get => _text;
		set
		{
			if (!String.Equals(this._text, value))
			{
				this._text = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(Text));
			}
		}
	}

	public string TypeDisplayText
	{
		get
		{
			// A null Type counts as not containing the marker. Any Type not containing the check-in marker
			// shows the help-alert title.
			if (Type?.Contains(StringResources.MessageTemplateCheckInType) == true)
			{
				return StringResources.CheckInContactsCheckInTitle;
			}

			return StringResources.CheckInContactsHelpAlertTitle;
		}
	}

	public bool IsSelected
	{
		get => _selected;
		set
		{
			// Selection counts as a model change as well, setting IsChanged like the content
			// fields.
			if (_selected != value)
			{
				_selected = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(IsSelected));
			}
		}
	}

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

	public void PopulateClone(MessageTemplate clone)
	{

	}

	MessageTemplate ICloneable<MessageTemplate>.Clone()
	{
		// The new instance is built from the public properties; TypeDisplayText is written out but
		// ignored on read.
		return JsonConvert.DeserializeObject<MessageTemplate>(JsonConvert.SerializeObject(this));
	}
}
