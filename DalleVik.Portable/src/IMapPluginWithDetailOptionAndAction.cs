namespace DalleVik.Portable
{
    /// <summary>Map menu plugin with a sub switch under its main switch (the tools menu's bottom option).</summary>
    public interface IMapPluginWithDetailOptionAndAction : IMapMenuItemPlugin
    {
        bool ShouldShowSubView { get; }
        bool SubSwitchOn { get; set; }
    }
}
