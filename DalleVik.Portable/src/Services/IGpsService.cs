/*
 * Callback type for GPS updates that carries a list of recent positions.
 */
using System.Collections.Generic;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public delegate void GpsUpdateEventHandler(IList<PositionDetail> recent);
}
