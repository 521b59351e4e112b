/*
 * Observable check-in contact with a name, rider id, types, and optional email and phone entries
 * that carry confirmation and decline dates. FullName, VerificationStatus, the verified and hide
 * flags and ContactOptedOut are computed on read from those entries. For that reason the setters
 * for the names, Email and Phone also raise PropertyChanged for the derived names. The
 * hand-written setters set IsChanged as well. Cloning through the interface is a JSON round trip
 * of the public properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models;

public class CheckInContact: ModelBase, ICloneable<CheckInContact>
{
	private string _firstName;
	private string _lastName;
	private string _riderId;
	private List<string> _types;
	private DateTime? _modificationDate;
	private CheckInContactEmail _email;
	private CheckInContactPhone _phone;

	public string FirstName
	{
		get => _firstName;
		set
		{
			if (!string.Equals(_firstName, value))
			{
				_firstName = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(FullName));
				RaisePropertyChanged(nameof(FirstName));
			}
		}
	}

	public string LastName
	{
		get => _lastName;
		set
		{
			if (!string.Equals(_lastName, value))
			{
				_lastName = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(FullName));
				RaisePropertyChanged(nameof(LastName));
			}
		}
	}

	/// <summary>
	/// A null part concatenates as empty, so a missing last name leaves a trailing space.
	/// </summary>
	public string FullName => FirstName + " " + LastName;

	public string VerificationStatus
	{
		get
		{
			var result = string.Empty;
			var phoneStatus = string.Empty;
			var emailStatus = string.Empty;
			var type = string.Empty;

			// Each entry that is present gets a verified or not-verified status from its
			// ConfirmationReceivedDate; an absent entry keeps an empty status. When both entries
			// are present and only one is verified, type names the other one: an unverified phone
			// with a verified email sets the mobile-number label, and the reverse sets Email.
			if (Phone != null)
			{
				phoneStatus = Phone.ConfirmationReceivedDate.HasValue ? StringResources.CheckInContactVerifiedText : StringResources.CheckInContactNotVerifiedText;

				if(Email?.ConfirmationReceivedDate != null)
				{
					type = StringResources.AddContactMobileNumber;
				}
			}

			if (Email != null)
			{
				emailStatus = Email.ConfirmationReceivedDate.HasValue ? StringResources.CheckInContactVerifiedText : StringResources.CheckInContactNotVerifiedText;

				if(Phone?.ConfirmationReceivedDate != null)
				{
					type = "Email";
				}
			}

			if ((phoneStatus == string.Empty || phoneStatus == StringResources.CheckInContactVerifiedText) && (emailStatus == string.Empty || emailStatus == StringResources.CheckInContactVerifiedText))
			{
				// Both phone and email either have not been attempted to verify OR have been successfully verified
				result = StringResources.CheckInContactVerifiedText;
			}
			else
			{
				// One or both phone and email have been attempted to verify but one or both have NOT been successfully verified
				result = StringResources.CheckInContactNotVerifiedText;
			}

			if (result == StringResources.CheckInContactNotVerifiedText)
			{
				// Example: an unverified phone with a verified email gives the mobile-number label
				// followed by the not-verified text. Both unverified gives only the not-verified
				// text after Trim, and neither entry present gives verified.
				if (phoneStatus != string.Empty && emailStatus != string.Empty)
				{
					return (type + " " + result).Trim();
				}
			}

			return result;
		}
	}

	public bool IsPhoneVerified
	{
		get
		{
			if (Phone?.ConfirmationReceivedDate != null)
			{
				return true;
			}

			return false;
		}
	}

	public bool IsEmailVerified
	{
		get
		{
			if (Email?.ConfirmationReceivedDate != null)
			{
				return true;
			}

			return false;
		}
	}

	public bool ShouldHideEmail
	{
		get
		{
			if (Email == null || string.IsNullOrEmpty(Email.Value))
			{
				return true;
			}

			return false;
		}
	}

	public bool ShouldHidePhone
	{
		get
		{
			if (Phone == null || string.IsNullOrEmpty(Phone.Value))
			{
				return true;
			}

			return false;
		}
	}

	public bool ContactOptedOut
	{
		get
		{
			// The result is true only when no channel with a non-empty value lacks a DeclinedDate,
			// which includes a contact that has no phone or email value at all.
			if (Phone != null && !string.IsNullOrEmpty(Phone.Value))
			{
				if (Phone.DeclinedDate == null)
				{
					return false;
				}
			}

			if (Email != null && !string.IsNullOrEmpty(Email.Value))
			{
				if (Email.DeclinedDate == null)
				{
					return false;
				}
			}

			return true;
		}
	}

	public string RiderId
	{
		get => _riderId;
		set => SetProperty(ref _riderId, value, "RiderId");
	}

	public List<string> Types
	{
		get => _types;
		set
		{
			// Lists are compared by reference, so mutating the same list raises nothing.
			if (!Equals(this._types, value))
			{
				this._types = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(Types));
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

	public CheckInContactEmail Email
	{
		get => _email;
		set
		{
			// Entries are compared by reference, so changing a field on the current entry in place
			// raises no notifications and leaves IsChanged alone.
			if (!Equals(this._email, value))
			{
				this._email = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(VerificationStatus));
				RaisePropertyChanged(nameof(IsEmailVerified));
				RaisePropertyChanged(nameof(ShouldHideEmail));
				RaisePropertyChanged(nameof(ContactOptedOut));
				RaisePropertyChanged(nameof(Email));
			}
		}
	}

	public CheckInContactPhone Phone
	{
		get => _phone;
		set
		{
			if (!Equals(this._phone, value))
			{
                this._phone = value;
				IsChanged = true;
				RaisePropertyChanged(nameof(VerificationStatus));
				RaisePropertyChanged(nameof(IsPhoneVerified));
				RaisePropertyChanged(nameof(ShouldHidePhone));
				RaisePropertyChanged(nameof(ContactOptedOut));
				RaisePropertyChanged(nameof(Phone));
			}
		}
	}

    public void PopulateClone(CheckInContact clone)
	{

	}

	CheckInContact ICloneable<CheckInContact>.Clone()
	{
		// Serializing and deserializing the whole object gives new nested entries and a new list.
		// Computed read-only properties are written out but not read back.
		return JsonConvert.DeserializeObject<CheckInContact>(JsonConvert.SerializeObject(this));
	}
}

public class CheckInContactEmail
{
	public string Value { get; set; }
	public DateTime? ConfirmationSendDate { get; set; }
	public DateTime? ConfirmationReceivedDate { get; set; }
	public DateTime? DeclinedDate { get; set; }
}

public class CheckInContactPhone
{
	public string Value { get; set; }
	public DateTime? ConfirmationSendDate { get; set; }
	public DateTime? ConfirmationReceivedDate { get; set; }
	public DateTime? DeclinedDate { get; set; }
	public string PhoneDisplay => PhoneNumberHelper.FormatPhoneNumberForContactsDisplay(Value);
}

public class CheckInContactResult
{
	public bool Succeeded { get; set; }
	public bool IsEmailUsed { get; set; }
	public bool IsPhoneUsed { get; set; }
}
