using System;

namespace DalleVik.Portable.PageModels
{
    public enum PageModelNavigationMode
    {
        Forward,
        Back,
        InPlace,
        Clear
    }

    /// <summary>
    /// What a page model is handed when it is navigated to: the caller's parameter, the direction, and the page model it came from.
    /// </summary>
    public class PageModelNavigationEventArgs : EventArgs
    {
        public PageModelNavigationEventArgs(object parameter, PageModelNavigationMode navigationMode, Type sourceType = null)
        {
            Parameter = parameter;
            PageModelNavigationMode = navigationMode;
            SourceType = sourceType;
        }

        public object Parameter { get; }

        public PageModelNavigationMode PageModelNavigationMode { get; }

        public Type SourceType { get; }

        public bool Forward => PageModelNavigationMode == PageModelNavigationMode.Forward;

        public bool Back => PageModelNavigationMode == PageModelNavigationMode.Back;
    }

    public enum TabType
    {
        Map,
        Rides,
        Performance,
        Battery,
        Maintenance,
        More,
        Home,
        GroupRide,
        Community
    }
}
