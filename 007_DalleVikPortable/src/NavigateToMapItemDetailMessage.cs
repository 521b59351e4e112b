using DalleVik.Portable.PageModels;
 
namespace DalleVik.Portable
{
    public class NavigateToMapItemDetailMessage
    {
        /// <summary>
        /// ChangeTabs defaults to true; viewModel is stored without a null check.
        /// </summary>
        public NavigateToMapItemDetailMessage (DrawerViewModel viewModel, bool changeTabs = true)
        {
            ViewModel = viewModel;
            ChangeTabs = changeTabs;
        }
 
        public bool ChangeTabs {  get; private set; }
        public DrawerViewModel ViewModel { get; private set; }
    }
}
