/*
 * Immutable-from-outside message that carries a navigation request to a map item's detail, filled
 * either with a DrawerViewModel or with a top drawer plus optional coordinate and zoom flags.
 */
using DalleVik.Portable.PageModels;
 
namespace DalleVik.Portable
{
    public class NavigateToMapItemDetailMessage
    {
        /// <summary>
        /// Only ViewModel and ChangeTabs are set here, so GeoCoordinate stays null and
        /// ZoomOnObjectCoordinate is false.
        /// </summary>
        public NavigateToMapItemDetailMessage (DrawerViewModel viewModel, bool changeTabs = true)
        {
            ViewModel = viewModel;
            ChangeTabs = changeTabs;
        }
 
        /// <summary>
        /// A top drawer; with a coordinate the map zooms to it, gently when asked.
        /// </summary>
        public NavigateToMapItemDetailMessage(DrawerViewModelBase topDrawerViewModel, bool changeTabs = true, Models.GeoCoordinate? geoCoordinate = null, bool addAsChild = false, bool shouldGentlyZoomOnObjectCoordinate = false)
        {
            // ViewModel is left null by this constructor.
            TopDrawerViewModel = topDrawerViewModel;
            ChangeTabs = changeTabs;
            GeoCoordinate = geoCoordinate;
            AddAsChild = addAsChild;
            ShouldGentlyZoomOnObjectCoordinate = shouldGentlyZoomOnObjectCoordinate;
        }

        public bool ChangeTabs {  get; private set; }
        public DrawerViewModel ViewModel { get; private set; }
        public DrawerViewModelBase TopDrawerViewModel { get; }
        public Models.GeoCoordinate? GeoCoordinate { get; }
        public bool AddAsChild { get; }
        /// <summary>
        /// Derived rather than stored: passing no coordinate (null) yields false, while any
        /// coordinate yields true.
        /// </summary>
        public bool ZoomOnObjectCoordinate => GeoCoordinate.HasValue;
        public bool ShouldGentlyZoomOnObjectCoordinate { get; }
    }
}
