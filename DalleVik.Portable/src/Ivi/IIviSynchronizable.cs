namespace DalleVik.Portable.Ivi
{
    /// <summary>
    /// A model that can be copied between the phone and a vehicle display.
    /// </summary>
    public interface IIviSynchronizable
    {
    }
}
