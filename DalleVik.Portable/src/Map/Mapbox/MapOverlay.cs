/*
 * Base class for map overlays that holds a name and a visibility flag and raises change events
 * when either changes. Setting either property to its current value returns early, so no event
 * fires.
 */
using System;
using System.ComponentModel;

namespace DalleVik.Portable.Map.Mapbox
{
	public abstract class MapOverlay : INotifyPropertyChanged
	{
		private string name;
		private bool isVisible = true;

		public event EventHandler VisibilityChanged;

		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Joins the runtime type name, the hash code in hex and the name, e.g. type Foo, hash 255
		/// and name "A" give "FooFFA"; a null name adds nothing.
		/// </summary>
		public string Handle => $"{GetType().Name}{GetHashCode():X}{Name}";

		public string Name
		{
			get => name;
			set
			{
				if (string.Equals(name, value, StringComparison.Ordinal))
				{
					return;
				}

				name = value;
				// Handle is built from Name, so its listeners are told as well.
				OnPropertyChanged(nameof(Handle));
				OnPropertyChanged(nameof(Name));
			}
		}

		public bool IsVisible
		{
			get => isVisible;
			set
			{
				if (isVisible == value)
				{
					return;
				}

				isVisible = value;
				OnIsVisibleChanged();
				OnPropertyChanged(nameof(IsVisible));
			}
		}
		
		public override string ToString()
		{
			return Handle;
		}
		
		private void OnIsVisibleChanged()
		{
			VisibilityChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
