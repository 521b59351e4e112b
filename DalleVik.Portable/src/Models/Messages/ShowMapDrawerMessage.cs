/*
 * Message naming a drawer type to show on the map, with an untyped navigation parameter and an
 * add-as-child flag that defaults to false; all three are set only at construction.
 */
using System;

namespace DalleVik.Portable.Models.Messages
{
    public class ShowMapDrawerMessage
    {
        public ShowMapDrawerMessage(Type drawerType, object drawerNavigationParameter, bool addAsChild = false)
        {
            DrawerNavigationParameter = drawerNavigationParameter;
            DrawerType = drawerType;
            AddAsChild = addAsChild;
        }

        public Type DrawerType { get; private set; }

        public object DrawerNavigationParameter { get; private set; }

        public bool AddAsChild { get; private set; }
    }
}
