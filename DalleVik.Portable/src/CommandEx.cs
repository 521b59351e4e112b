using System;
using Xamarin.Forms;

namespace DalleVik.Portable
{
	/// <summary>
	/// Adds CanExecute notifications to standard Commands, xaml compatible
	/// </summary>
	public class CommandEx : Command
	{
		Func<bool> _canExecute;
		public string Name;
		public CommandEx(Action execute, Func<bool> canExecute, string name = null) : base(execute)
		{
			_canExecute = canExecute;
			this.Name = name;
		}
		/// <summary>
		/// With no predicate, the command can always execute.
		/// </summary>
		public CommandEx(Action execute, string name = null) : this(execute, () => true)
		{
		}
		/// <summary>
		/// This hides Command.CanExecute with 'new', so _canExecute runs only when called through a
		/// CommandEx reference.
		/// </summary>
		public new bool CanExecute(object parameter)
		{
			return _canExecute();
		}

		/// <summary>
		///  	Notifies the system that the associated RaiseCanExecuteChanged has changed
		/// </summary>
		public new void ChangeCanExecute()
		{
			this.OnCanExecuteChanged();
		}
	}
}
