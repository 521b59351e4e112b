/*
 * Power states with fixed codes, including the transitions up and down.
 */
namespace DalleVik.Portable.Models
{
    public enum PowerStatusValue
    {
        Unknown = 0,
        On = 1,
        Off = 2,
        PoweringUp = 3,
        PoweringDown = 4
    }
}
