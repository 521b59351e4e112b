/*
 * A coordinate that is paired with a time.
 */
using System;

namespace DalleVik.Portable.Models
{
    public interface IConnectedLocation : ILatLon
    {
        DateTime Time { get; }
    }
}
