/*
 * Clock whose Now() can be read and changed through SetTime.
 */
using System;

namespace DalleVik.Portable.Services
{
    public interface ITimeService
    {
        DateTime Now();
        void SetTime(DateTime now);
    }
}
