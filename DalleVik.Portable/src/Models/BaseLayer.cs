using System;
using System.ComponentModel;

namespace DalleVik.Portable.Models
{
	/// <summary>
	/// A base layer is a layer of basemap content, such as roads, land, water, parks, and other features. 
	/// </summary>
	public class BaseLayer : INotifyPropertyChanged
	{
		string name;
		string path;

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return name; }
			set
			{
				// The static string.Equals compares ordinally and treats two nulls as equal.
				// Assigning the same text again raises no PropertyChanged.
				if (string.Equals(name, value))
					return;
				
				name = value;
				OnPropertyChanged ("Name");
			}
		}

		/// <summary>
		/// Gets or sets the path.
		/// </summary>
		/// <value>The path.</value>
		public string Path
		{
			get { return path; }
			set
			{
				if (string.Equals(path, value))
					return;

				path = value;
				OnPropertyChanged ("Path");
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
			// The handler is copied to a local first, so a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			var changed = PropertyChanged;
			if (changed != null)
			{
				changed(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
