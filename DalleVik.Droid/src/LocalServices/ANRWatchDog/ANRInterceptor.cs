/*
 * Android IANRInterceptor whose constructor stores the given ANR time span in a read-only field.
 */
using System;
using ANRWatchDog;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Droid.LocalServices.ANRWatchDog
{
    public class ANRInterceptor : IANRInterceptor, IEnableLogger
    {
        private readonly TimeSpan anrTimeSpan;

        public ANRInterceptor(TimeSpan anrTimeSpan)
        {
            this.anrTimeSpan = anrTimeSpan;
        }
    }
}
