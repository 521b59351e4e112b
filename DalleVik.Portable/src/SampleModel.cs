/*
 * Holds editable text and date values for binding. Each setter ignores an unchanged value, then
 * stores the new one, sets the inherited IsChanged flag and raises PropertyChanged with the
 * property's name. Input, Date and SomeNumber also write the new value to the Splat debug log, but
 * Title does not.
 */
using DalleVik.Portable.Models;
using Splat;
using System;
using System.ComponentModel;

namespace DalleVik.Portable
{
	public class SampleModel : ModelBase, IEnableLogger, INotifyPropertyChanged
	{
		string input;
		DateTime date;
		string someNumber;
		string title;

		/// <summary>
		/// Keeps subscriber delegates out of the model's serialized form.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				if (string.Equals(title, value, StringComparison.Ordinal))
					return;
				title = value;
				IsChanged = true;
				OnPropertyChanged("Title");
			}
		}

		public string Input
		{
			get
			{
				return input;
			}

			set
			{
				if (string.Equals(input, value, StringComparison.Ordinal))
					return;
				input = value;
				IsChanged = true;
				OnPropertyChanged("Input");
				this.Log().Debug(value);
			}
		}

		public DateTime Date
		{
			get
			{
				return date;
			}
			set
			{
				// DateTime equality compares ticks only, so values that differ just in Kind count
				// as unchanged.
				if (DateTime.Equals(date, value))
					return;
				date = value;
				IsChanged = true;
				OnPropertyChanged("Date");
				this.Log().Debug(value);
			}
		}

		public string SomeNumber
		{
			get
			{
				return someNumber;
			}
			set
			{
				if (string.Equals(someNumber, value, StringComparison.Ordinal))
					return;
				someNumber = value;
				IsChanged = true;
				OnPropertyChanged("SomeNumber");
				this.Log().Debug(value);
			}
		}

		public virtual void OnPropertyChanged(string propertyName)
		{
			// Copying to a local stops a concurrent unsubscribe from nulling the delegate between
			// the check and the call.
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
