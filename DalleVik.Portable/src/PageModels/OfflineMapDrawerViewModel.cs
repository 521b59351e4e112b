/*
 * Drawer view model that closes the drawer and reports whether the offline map manager should be
 * shown. It reports this through a callback received on navigation.
 */
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
	public class OfflineMapDrawerViewModel:DrawerViewModel
	{
		/// <summary>
		/// This is null until OnNavigatedTo runs, so either command executed earlier throws.
		/// </summary>
		Action<bool> onSelected;
		public OfflineMapDrawerViewModel():base()
		{
		}


		public CommandEx DontShowOfflineMapManager
		{
			get
			{
				return new CommandEx(()=>
					{
						CloseDrawerCommand.Execute(null);
						onSelected(false);
					}, "DontShowOfflineMapManager");
			}
		}
		public CommandEx ShowOfflineMapManager
		{
			get
			{
				return new CommandEx(()=>
					{
						CloseDrawerCommand.Execute(null);
						onSelected(true);
					}, "ShowOfflineMapManager");
			}
		}
		

		public override Task OnNavigatedTo (object parameter)
		{
			// The navigation parameter must be an Action<bool>, otherwise the cast throws.
			onSelected=(Action<bool>)parameter;
			return base.OnNavigatedTo (parameter);
		}
	}
}
