namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Messages between view models and subview models. View models will
    /// choose to act upon these messages
    /// </summary>
    public enum TabBarMessageType
    {
        Appearing,
        DoneButtonPressed,
        HideTabBarWithDone,
        ShowTabBarWithDone,
        HideTabBarWithCancel,
        ShowTabBarWithCancel,
        HideTabBarWithSubmit,
        ShowTabBarWithSubmit,
        HideTabBar,
        ShowTabBar,
        HideButtonBar,
        DisableButton,
        EnableButton
    }
}
