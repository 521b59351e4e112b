/*
 * Bindable state for a gauge: whether it is visible, plus its icon, units and displayed value as
 * strings. Each setter raises PropertyChanged only when the value actually changes. A new instance
 * starts visible, with empty units and the value "0".
 */
using System;
using Xamarin.Forms;
using System.ComponentModel;

namespace DalleVik.Portable
{
    public class GaugeViewModel : INotifyPropertyChanged
    {
		public GaugeViewModel()
		{
			IsVisible = true;
			Units = string.Empty;
			Value = "0";
		}

		public bool IsVisible
		{
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;
					OnPropertyChanged("IsVisible");
				}
            }
		}
        private bool _IsVisible;

		public string Icon
		{
			get { return _Icon; }
			set
			{
				// The comparison ignores case, so setting "KM" after "km" raises no notice and
				// keeps the old casing.
				if (!string.Equals(_Icon, value, StringComparison.OrdinalIgnoreCase))
				{
					_Icon = value;
					OnPropertyChanged("Icon");
				}
			}
		}
		private string _Icon;

		public string Units
		{
			get { return _Units; }
			set
			{
				if (!string.Equals(_Units, value, StringComparison.OrdinalIgnoreCase))
				{
					_Units = value;
					OnPropertyChanged("Units");
				}
            }
		}
		private string _Units;

		public string Value
		{
			get { return _Value; }
			set
			{
				if (!string.Equals(_Value, value, StringComparison.OrdinalIgnoreCase))
				{
					_Value = value;
					OnPropertyChanged("Value");
				}
            }
		}
		private string _Value;


		/// <summary>
		/// Applying NonSerialized to the backing field keeps subscribed handlers out of
		/// serialization.
		/// </summary>
		[field: NonSerialized()]
		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			// The null check skips raising the event when no handler is subscribed.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
