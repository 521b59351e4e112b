using System.Windows.Input;

namespace DalleVik.Portable
{
    /// <summary>Map menu plugin with a value set under its menu item (the tools menu's detail option).</summary>
    public interface IMapPluginWithDetailOption<T>
    {
        T MenuItemExtraValue { get; set; }
        ICommand SnowConditionValueChangedCommand { get; }
    }
}
