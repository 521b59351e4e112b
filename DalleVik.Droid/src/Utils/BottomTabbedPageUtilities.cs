/*
 * Adjusts the shifting behaviour of a bottom navigation view. It writes the private mShiftingMode
 * field of the first child menu view through Java reflection, sets shifting on each item view, and
 * then refreshes the menu view. Every step sits inside exception handlers, so a layout or library
 * that does not match simply leaves the view as it was.
 */
using Android.Views;
using Google.Android.Material.BottomNavigation;
using Java.Lang.Reflect;
using System;

namespace DalleVik.Droid.Utils
{
    public static class BottomTabbedPageUtilities
    {
        public static void SetShiftMode(this BottomNavigationView bottomNavigationView, bool enableShiftMode, bool enableItemShiftMode)
        {
            try
            {
                // Only the first child is examined. If that child is not a
                // BottomNavigationMenuView, nothing is changed.
                var mainTabStrip = bottomNavigationView.GetChildAt(0) as BottomNavigationMenuView;

                if (mainTabStrip == null)
                {
                    return;
                }

                // If the field does not exist, GetDeclaredField throws and this catch moves on to
                // the per-item step, so item shifting is still applied.
                try
                {
                    Field shiftingModeField = mainTabStrip.Class.GetDeclaredField("mShiftingMode");
                    shiftingModeField.Accessible = true;
                    shiftingModeField.SetBoolean(mainTabStrip, enableShiftMode);
                    // Access is restored after the write, and the field handle is disposed.
                    shiftingModeField.Accessible = false;
                    shiftingModeField.Dispose();
                }
                catch (Exception)
                {
                }

                for (int i = 0; i < mainTabStrip.ChildCount; i++)
                {
                    var item = mainTabStrip.GetChildAt(i) as BottomNavigationItemView;

                    if (item != null)
                    {
                        item.SetShifting(enableItemShiftMode);
                        // Re-applies each item's own checked state from its menu data after its
                        // shifting setting changes.
                        item.SetChecked(item.ItemData.IsChecked);
                    }
                }
                // Refreshes the menu view so the new settings take effect.
                mainTabStrip.UpdateMenuView();
            }
            catch (Exception)
            {
            }
        }
    }
}
