/*
 * Shows a dealer list entry: the base cell's layout with a contact block stacked beneath it. Five
 * two-way bindable properties carry the address, email, phone, website and preferred-dealer flag.
 * Each setter skips unchanged values, stores through SetValue and raises a change notification.
 * The constructor must clear View first, then build and bind the contact view, then install the
 * new stack as the cell's view.
 */
using System;
using System.Linq.Expressions;
using Xamarin.Forms;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
	public class DealersListCell : DistanceToCell
	{
		/// <summary>
		/// The property-changed callback writes the new value back through the setter, where the
		/// equality guard sees it already stored and returns, so SetValue is not repeated.
		/// </summary>
		static BindableProperty addressProperty  =
			BindableProperty.Create<DealersListCell, Address> (ctrl => ctrl.Address, default(Address), BindingMode.TwoWay, null, (bindable, oldValue, newValue) => ((DealersListCell)bindable).Address = newValue);
		static BindableProperty emailProperty =
			BindableProperty.Create<DealersListCell, string> (ctrl => ctrl.Email, string.Empty, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => ((DealersListCell)bindable).Email  = newValue);
		static BindableProperty isPreferredDealerProperty =
		BindableProperty.Create<DealersListCell, bool> (ctrl => ctrl.IsPreferredDealer, false, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => ((DealersListCell)bindable).IsPreferredDealer = newValue);
		static BindableProperty phoneProperty =
			BindableProperty.Create<DealersListCell, string> (ctrl => ctrl.Phone, string.Empty, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => ((DealersListCell)bindable).Phone  = newValue);
		static BindableProperty websiteProperty =
			BindableProperty.Create<DealersListCell, string> (ctrl => ctrl.Website, string.Empty, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => ((DealersListCell)bindable).Website  = newValue);
		ContactView contactView;

		public static BindableProperty AddressProperty {
			get { return addressProperty; }
		}

		public static BindableProperty EmailProperty {
			get { return emailProperty; }
		}

		public static BindableProperty IsPreferredDealerProperty {
			get { return isPreferredDealerProperty; }
		}

		public static BindableProperty PhoneProperty {
			get { return phoneProperty; }
		}

		public static BindableProperty WebsiteProperty {
			get { return websiteProperty; }
		}

		public Address Address
		{
			get
			{
				return (Address)GetValue(AddressProperty);
			}
			set
			{
				// Address is compared with ==, so for this reference type the result depends on
				// how Address defines equality.
				if (Address == value)
					return;

				SetValue(AddressProperty, value);
				OnPropertyChanged("Address");
			}
		}

		public string Email
		{
			get
			{
				return (string)GetValue(EmailProperty);
			}
			set
			{
				// Ordinal comparison is case-sensitive, so changing only the letter case of an
				// email still counts as a change and is stored.
				if (string.Equals(Email, value, StringComparison.Ordinal))
					return;

				SetValue(EmailProperty, value);
				OnPropertyChanged("Email");
			}
		}

		public bool IsPreferredDealer
		{
			get
			{
				return (bool)GetValue(IsPreferredDealerProperty);
			}
			set
			{
				if (IsPreferredDealer == value)
					return;

				SetValue(IsPreferredDealerProperty, value);
				OnPropertyChanged("IsPreferredDealer");
			}
		}

		public string Phone
		{
			get
			{
				return (string)GetValue(PhoneProperty);
			}
			set
			{
				if (string.Equals(Phone, value, StringComparison.Ordinal))
					return;

				SetValue(PhoneProperty, value);
				OnPropertyChanged("Phone");
			}
		}

		public string Website
		{
			get
			{
				return (string)GetValue(WebsiteProperty);
			}
			set
			{
				if (string.Equals(Website, value, StringComparison.Ordinal))
					return;

				SetValue(WebsiteProperty, value);
				OnPropertyChanged("Website");
			}
		}

		public DealersListCell (double dipWidth) : base ()
		{
			// CellLayout is reused as the first child of the new stack below, so the cell's view
			// is cleared before that layout is placed elsewhere.
			View = null; // Removes the standard cell layout.

			contactView = new ContactView (false, dipWidth)
			{ 
				Padding = new Thickness (15d, 10d, 15d, 0d),
			};
			// These paths carry this cell's property names and resolve against the contact view's
			// binding context.
			contactView.SetBinding<DealersListCell> (ContactView.AddressProperty, vm => vm.Address);
			contactView.SetBinding<DealersListCell> (ContactView.EmailProperty, vm => vm.Email);
			contactView.SetBinding<DealersListCell> (ContactView.PhoneProperty, vm => vm.Phone);
			contactView.SetBinding<DealersListCell> (ContactView.WebsiteProperty, vm => vm.Website);
			// Contact details appear only when IsPreferredDealer is true; otherwise the stack
			// effectively shows just CellLayout.
			contactView.SetBinding<DealersListCell> (ContactView.IsVisibleProperty, vm => vm.IsPreferredDealer);

			var mainLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness (0d, 10d, 0d, 10d),
				Spacing = 0d,
				Children ={CellLayout, contactView},
				BackgroundColor = Color.White
			};

			View = mainLayout;
		}
	}
}
