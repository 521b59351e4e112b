/*
 * Holds one external contact's address, coordinate, email, phone and website, and exposes each as
 * a command that opens a map, the dialer, a browser or an email composer. The command properties
 * build a fresh command on every read, capturing the values current at that moment. Each setter
 * raises a notification for its related command name, so bound controls read the command again and
 * get one built from the new data. Empty email, phone or website values yield a command that calls
 * LogError with the kind of value missing.
 */
using System;
using System.Linq.Expressions;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using Lotz.Xam.Messaging;

namespace DalleVik.Portable
{
	public class ExternalContact : DalleVik.Portable.PageModels.ViewModelBase
	{
		Address address;
		string emailAddress;
		string emailBody;
		string emailSubject;
		string phone;
		string website;
		string contactName;
		GeoCoordinate coordinate;

		public ExternalContact () 
		{
			// Starting both at empty rather than null keeps the subject and body handed to the
			// email builder non-null until they are set.
			EmailBody = string.Empty;
			EmailSubject = string.Empty;
		}

		public Address Address{
			get { return this.address;}
			set {
				if (this.address == value)
					return;

				this.address = value;
				// Notifying the command name makes bindings fetch a new command built from the new
				// address.
				this.RaisePropertyChanged ("NavigateToAddressCommand");
				this.RaisePropertyChanged ("Address"); 
			}
		}
		public string EmailAddress{
			get { return this.emailAddress;}
			set {
				if (string.Equals(this.emailAddress, value, StringComparison.Ordinal))
					return;

				this.emailAddress = value;
				this.RaisePropertyChanged ("NavigateToEmailCommand");
				this.RaisePropertyChanged ("EmailAddress"); 
			}
		}
		public string EmailBody{
			get { return this.emailBody;}
			set {
				if (string.Equals(this.emailBody, value, StringComparison.Ordinal))
					return;

				this.emailBody = value;
				this.RaisePropertyChanged ("NavigateToEmailCommand");
				this.RaisePropertyChanged ("EmailBody"); 
			}
		}
		public string EmailSubject{
			get { return this.emailSubject;}
			set {
				if (string.Equals(this.emailSubject, value, StringComparison.Ordinal))
					return;

				this.emailSubject = value;
				this.RaisePropertyChanged ("NavigateToEmailCommand");
				this.RaisePropertyChanged ("EmailSubject"); 
			}
		}
		public string Phone{
			get { return this.phone;}
			set {
				if (string.Equals(this.phone, value, StringComparison.Ordinal))
					return;

				this.phone = value;
				this.RaisePropertyChanged ("NavigateToPhoneCommand");
				this.RaisePropertyChanged ("Phone"); 
			}
		}
		public string Website{
			get { return this.website;}
			set {
				if (string.Equals(this.website, value, StringComparison.Ordinal))
					return;

				this.website = value;
				this.RaisePropertyChanged ("NavigateToWebsiteCommand");
				this.RaisePropertyChanged ("Website"); 
			}
		}
		public string ContactName{
			get { return this.contactName;}
			set {
				if (string.Equals(this.contactName, value, StringComparison.Ordinal))
					return;

				this.contactName = value;
				this.RaisePropertyChanged ("ContactName"); 
			}
		}
		public GeoCoordinate Coordinate{
			get { return this.coordinate;}
			set {
				// There is no equality check here, so every assignment, even of the same value,
				// raises both notifications.
				this.coordinate = value;
				this.RaisePropertyChanged ("NavigateToAddressCommand");
				this.RaisePropertyChanged ("Coordinate"); 
			}
		}

		public CommandEx NavigateToAddressCommand {
			get {// Generate the new command each time so the KEY is recalcuated... 
				string request = null;

				// A non-empty formatted address takes priority, and the coordinate is used only
				// without one.
				var addressQuery = Address != null ? Address.AddressUrlFormatted : null;

				if (!string.IsNullOrEmpty(addressQuery))
				{
					//this will go to moving map
					request = Device.OnPlatform<string>(
						String.Format("http://maps.apple.com/maps?daddr={0}", addressQuery),
						String.Format("geo:0,0?q={0}", addressQuery),      
						string.Empty);

				} else {
					// Invariant culture with five decimals keeps a dot separator whatever the
					// device locale, e.g. latitude 12.3456789 and longitude 98.7654321 give
					// "12.34568,98.76543".
					var locationString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:f5},{1:f5}", Coordinate.Latitude, Coordinate.Longitude);

					// OnPlatform picks the iOS, Android or Windows Phone value in that order, so
					// Windows Phone gets an empty request.
					request = Device.OnPlatform<string>(
						String.Format("http://maps.apple.com/maps?saddr=Current+Location&daddr={0}", locationString),
						String.Format("http://maps.google.com/maps?saddr=My+Location&daddr={0}", locationString),      
						string.Empty);
				}

				// The lambda captures the local request, so the URI is fixed when the property is
				// read, not when the command runs.
				return new CommandEx(() => this.NavigateToExternalUri(request), "NavigateToAddressCommand");
			}
		}

		public CommandEx NavigateToEmailCommand {
			get {// Generate the new command each time so the KEY is recalcuated... 
				CommandEx command;
				if (string.IsNullOrWhiteSpace (this.EmailAddress)) {
					command = new CommandEx(() => LogError("email"), "NavigateToEmailCommand");
				} else {
					// Nothing happens when the device reports it cannot send email, and the
					// explicit canExecute always returns true.
					command = new CommandEx(() => {
						var emailer = MessagingPlugin.EmailMessenger;
						if (emailer.CanSendEmail)
						{
							var email = new EmailMessageBuilder()
								.To(EmailAddress)
								.Subject(EmailSubject)
								.Body(EmailBody)
								.Build();

							// Send the email
							emailer.SendEmail(email);
						}
					}, () => true, "NavigateToEmailCommand");
				}
				return command;
			}
		}

		public CommandEx NavigateToPhoneCommand {
			get {// Generate the new command each time so the KEY is recalcuated... 
				CommandEx command;
				if (string.IsNullOrWhiteSpace (this.Phone)) {
					command = new CommandEx(() => LogError("phone"), "NavigateToPhoneCommand");
				} else {
					string phoneString;
					// Every non-digit is stripped, including a leading plus sign, so "(555)
					// 123-4567" becomes "tel:5551234567".
					var numberOnly = System.Text.RegularExpressions.Regex.Replace(Phone, @"[^\d]", string.Empty);
					phoneString = string.Format("tel:{0}", numberOnly);
					command = new CommandEx(() => this.NavigateToExternalUri(phoneString), "NavigateToPhoneCommand");
				}
				return command;
			}
		}

		public CommandEx NavigateToWebsiteCommand { 
			get {// Generate the new command each time so the KEY is recalcuated... 

				CommandEx command;
				if (string.IsNullOrWhiteSpace (this.Website)) {
					command = new CommandEx(() => LogError("website"), "NavigateToWebsiteCommand");
				} else {
					string url = this.Website;

					if (!url.StartsWith ("http://") && !url.StartsWith ("https://")) {
						url = "http://" + this.Website;
					}

					command = new CommandEx(() => 
						this.NavigateToExternalUri(url), "NavigateToWebsiteCommand");
				}
				return command;
			}
		}

		/// <summary>
		/// The fallback commands call this with "email", "phone" or "website". Its body is empty,
		/// so those commands have no visible effect.
		/// </summary>
		public void LogError(string type){
		}
	}
}
