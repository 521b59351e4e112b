namespace DalleVik.Portable.PageModels
{
    public static class DrawerHelpers
    {
        /// <summary>
        /// The same drawer type already open for the same parameter.
        /// </summary>
        public static bool AreDrawersSame(DrawerViewModelBase drawer, object parameter, DrawerViewModelBase currentDrawer)
        {
            return drawer != null && currentDrawer != null && drawer.GetType() == currentDrawer.GetType() && Equals(parameter, currentDrawer.Parameter);
        }
    }
}
