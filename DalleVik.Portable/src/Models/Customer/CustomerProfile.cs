/*
 * An editable customer profile built on ModelBase's IsChanged flag. Each setter ignores a value
 * equal to the current one; otherwise it stores the value, sets IsChanged and raises notifications
 * for its own property and any property derived from it. ProfilePhoneNumber reads and writes the
 * first entry of Phones, creating that entry if the list is empty. AddressesOrderedByPreference
 * returns a sorted copy of Addresses each time it is read. Both lists start empty in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models.Customer 
{
    public class CustomerProfile : ModelBase 
	{
		public CustomerProfile()
		{
			Addresses = new List<CustomerAddress>();
			Phones = new List<CustomerPhone>();
		}

		private string _firstName;
		public string FirstName
		{
			get { return _firstName; }
			set
			{
				if (string.Equals(_firstName, value, StringComparison.Ordinal))
				{
					return;
				}

				_firstName = value;
				IsChanged = true;

				RaisePropertyChanged(nameof(FirstName));
			}
		}

		private string _lastName;
		public string LastName
		{
			get { return _lastName; }
			set
			{
				if (string.Equals(_lastName, value, StringComparison.Ordinal))
				{
					return;
				}

				_lastName = value;
				IsChanged = true;

				RaisePropertyChanged(nameof(LastName));
			}
		}

		private IList<CustomerAddress> _addresses;
		public IList<CustomerAddress> Addresses
		{
			get { return _addresses; }
			set
			{
				if (Equals(Addresses, value))
				{
					return;
				}

				_addresses = value;
				IsChanged = true;

				// AddressesOrderedByPreference is derived from Addresses, so it is announced as
				// well. Adding or removing items in the existing list raises neither notification.
				RaisePropertyChanged(nameof(AddressesOrderedByPreference));
				RaisePropertyChanged(nameof(Addresses));
			}
		}

		private IList<CustomerPhone> _phones;
		public IList<CustomerPhone> Phones
		{
			get { return _phones; }
			set
			{
				if (Equals(Phones, value))
				{
					return;
				}

				_phones = value;
				IsChanged = true;

				// ProfilePhoneNumber reads the first phone, so replacing the list can change it.
				RaisePropertyChanged(nameof(ProfilePhoneNumber));
				RaisePropertyChanged(nameof(Phones));
			}
		}

		public string ProfilePhoneNumber
		{
			get
			{
				// Uses the first phone in list order, not the one marked IsDefault. An empty list
				// gives an empty string.
				return Phones.Any() ? Phones.First().PhoneNumber : string.Empty;
			}

			set
			{
				if (string.Equals(ProfilePhoneNumber, value, StringComparison.Ordinal))
				{
					return;
				}

				// With no phones, this adds a default phone with a new id and calling code "1", so
				// setting a number on an empty profile creates the entry instead of failing on
				// First.
				if (!Phones.Any())
				{
					Phones.Add(new CustomerPhone
					{
						PhoneId = Guid.NewGuid(),
						IsDefault = true,
						CallingCode = "1"
					});
				}

				// Changes the phone object in place, so Phones itself is not announced; only
				// ProfilePhoneNumber is.
				Phones.First().PhoneNumber = value;
				IsChanged = true;

				RaisePropertyChanged(nameof(ProfilePhoneNumber));
			}
		}

		public IList<CustomerAddress> AddressesOrderedByPreference
		{
			get
			{
				// Sorts a copy, so Addresses keeps its own order.
				var sortedList = Addresses.ToList();

				// Ranks addresses preferred for both billing and shipping first, then billing
				// only, then shipping only, then the rest. For example, a billing-only address a
				// and a shipping-only address b: neither has both, a has billing and b does not,
				// so the result is -1 and a comes first. List.Sort is unstable, so addresses of
				// the same rank may change order between reads.
				sortedList.Sort((a, b) =>
				{
					if (a.PreferredAs.Contains(CustomerAddress.BillingPreference) && a.PreferredAs.Contains(CustomerAddress.ShippingPreference))
					{
						return -1;
					}

					if (b.PreferredAs.Contains(CustomerAddress.BillingPreference) && b.PreferredAs.Contains(CustomerAddress.ShippingPreference))
					{
						return 1;
					}

					if (a.PreferredAs.Contains(CustomerAddress.BillingPreference) && !b.PreferredAs.Contains(CustomerAddress.BillingPreference))
					{
						return -1;
					}

					if (!a.PreferredAs.Contains(CustomerAddress.BillingPreference) && b.PreferredAs.Contains(CustomerAddress.BillingPreference))
					{
						return 1;
					}

					if (a.PreferredAs.Contains(CustomerAddress.ShippingPreference) && !b.PreferredAs.Contains(CustomerAddress.ShippingPreference))
					{
						return -1;
					}

					if (!a.PreferredAs.Contains(CustomerAddress.ShippingPreference) && b.PreferredAs.Contains(CustomerAddress.ShippingPreference))
					{
						return 1;
					}

					if (!a.PreferredAs.Contains(CustomerAddress.BillingPreference) && !a.PreferredAs.Contains(CustomerAddress.ShippingPreference))
					{
						return 1;
					}

					if (!b.PreferredAs.Contains(CustomerAddress.BillingPreference) && !b.PreferredAs.Contains(CustomerAddress.ShippingPreference))
					{
						return -1;
					}

					return 0;
				});

				return sortedList;
			}
		}
    }
}
