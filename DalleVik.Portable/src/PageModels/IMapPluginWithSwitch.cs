/*
 * Map plugin with a boolean switch, a change event that passes the new value, and a flag marking
 * that the initial state was set.
 */
namespace DalleVik.Portable.PageModels
{
    public delegate void SwitchChangedEventHandler(object sender, bool value);

    public interface IMapPluginWithSwitch
    {
        bool SwitchOn { get; set; }

        event SwitchChangedEventHandler SwitchOnChanged;

        bool IsInitialSwitchStateSet { get; set; }
    }
}
