/*
 * Carries a bottom-drawer view model and a ChangeTabs flag that defaults to false; both are fixed
 * after construction.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable
{
	public class NavigateToMapBottomItemDetailMessage
	{
		public NavigateToMapBottomItemDetailMessage(BottomDrawerViewModel viewModel, bool changeTabs = false)
		{
			this.ViewModel = viewModel;
			this.ChangeTabs = changeTabs;
		}

		public bool ChangeTabs { get; private set; }
		public BottomDrawerViewModel ViewModel { get; private set; }
	}
}
