/*
 * Supplies the device's local clock time; setting the time is not supported and always throws.
 */
using System;

namespace DalleVik.Portable.Services
{
    public class TimeService : ITimeService
    {
        public DateTime Now()
        {
            return DateTime.Now;
        }

        public void SetTime(DateTime date)
        {
            throw new NotSupportedException();
        }
    }
}
