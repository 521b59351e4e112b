/*
 * Map plugin event asking a host to show a drawer of a given type with a parameter, optionally as
 * a child.
 */
using System;

namespace DalleVik.Portable.PageModels
{
    public delegate void ShowDrawerRequestedDelegate(Type drawerType, object parameter, bool addAsChild);

    public interface IMapPluginWithDrawer
    {
        event ShowDrawerRequestedDelegate ShowDrawerRequested;
    }
}
