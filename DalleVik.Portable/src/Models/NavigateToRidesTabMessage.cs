/*
 * Carries a RidesTabs value, taken from the page-models namespace, that is fixed after
 * construction.
 */
using DalleVik.Portable.PageModels;
using System;

namespace DalleVik.Portable.Models
{
    public class NavigateToRidesTabMessage
    {
        public NavigateToRidesTabMessage(RidesTabs type)
        {
            Type = type;
        }

        public RidesTabs Type { get; private set; }

    }
}
