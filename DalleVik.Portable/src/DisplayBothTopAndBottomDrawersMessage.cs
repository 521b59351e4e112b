/*
 * Pairs two drawer view models, one for the top and one for the bottom. Both are fixed at
 * construction because their setters are private, and neither is checked for null.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable
{
    public class DisplayBothTopAndBottomDrawersMessage
    {
        public DisplayBothTopAndBottomDrawersMessage(DrawerViewModelBase topDrawerViewModel, DrawerViewModelBase bottomDrawerViewModel)
        {
            TopDrawerViewModel = topDrawerViewModel;
            BottomDrawerViewModel = bottomDrawerViewModel;
        }

        public DrawerViewModelBase TopDrawerViewModel { get; private set; }
        public DrawerViewModelBase BottomDrawerViewModel { get; private set; }
    }
}
