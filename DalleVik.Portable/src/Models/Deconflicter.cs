namespace DalleVik.Portable.Models
{
    /// <summary>Settles the differences between the phone's and the display's copies of T when they are synchronised.</summary>
    public class Deconflicter<T>
    {
    }
}
