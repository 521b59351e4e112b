/*
 * Holds the bindable state of one ride planning button: its command, label, optional stop number
 * with a colour, and a delete flag. Each setter raises PropertyChanged only when the value
 * actually changes.
 */
using Rg.Plugins.Popup.Services;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
	public class RidePlanningButtonViewModel : ViewModelBase
    {
		private CommandEx command;
		private string text;
		private string stopNumberText;
		/// <summary>
		/// The delete flag and the stop number both start off.
		/// </summary>
		private bool isDelete = false;
		private bool showStopNumber = false;
		/// <summary>
		/// Not initialized, so it holds the default Color until a caller sets one.
		/// </summary>
		private Color stopColor;

		public CommandEx Command
		{
			get
			{
				return this.command;
			}

			set
			{
				if (object.Equals(this.command, value)) return;
				this.command = value;
				this.RaisePropertyChanged(() => Command);
			}
		}

		public string Text
		{
			get => text;
			set
			{
				// Ordinal comparison is case-sensitive, so changing "a" to "A" raises a change,
				// while null to null does not.
				if (System.String.Equals(this.text, value, System.StringComparison.Ordinal)) return;
				text = value;
				this.RaisePropertyChanged(()=> Text);
			}
		}

		public string StopNumberText
		{
			get => stopNumberText;
			set
			{
				if (System.String.Equals(this.stopNumberText, value, System.StringComparison.Ordinal)) return;

				stopNumberText = value;
				this.RaisePropertyChanged(()=> StopNumberText);
			}
		}
		
		public bool IsDelete
		{
			get { return isDelete; }
			set
			{
				if (this.isDelete == value) return;
				isDelete = value;
				this.RaisePropertyChanged(() => IsDelete);
			}
		}

		public bool ShowStopNumber
		{
			get { return showStopNumber; }
			set
			{
				if (this.showStopNumber == value) return;
				showStopNumber = value;
				this.RaisePropertyChanged(() => ShowStopNumber);
			}
		}

		public Color StopColor
		{
			get => stopColor;
			set
			{
				// Color is compared by value, so assigning an equal colour raises nothing.
				if (stopColor == value)
				{
					return;
				}
				stopColor = value;
				RaisePropertyChanged(()=>StopColor);
			}
		}
	}
}
