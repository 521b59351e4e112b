namespace DalleVik.Portable
{
    #region using

    using System;
    using Splat;
    using Xamarin.Forms;

    #endregion

    /// <summary>
    /// Platform helpers that log through Splat.
    /// </summary>
    public class LegacyFunctions : IEnableLogger
    {
        /// <summary>
        /// Physical representation of testing mode
        /// </summary>
        public static bool IsTesting { get; set; }

        /// <summary>
        /// Outputs the current platform for testing purpose.
        /// Adding this to "ExcludeFromCodeCoverage" list.
        /// </summary>
        /// <value>
        /// The runtime platform.
        /// </value>
        public static string RuntimePlatform
        {
            get
            {
                // In testing mode this reports "iOS" without reading Xamarin's Device.
                if (IsTesting)
                {
                    return "iOS";
                }
                else
                {
                    return Device.RuntimePlatform;
                }
            }
        }

        /// <summary>
        /// Method to replace OnPlatform method in Device class
        /// </summary>
        /// <typeparam name="T">Some generic type</typeparam>
        /// <param name="ios">Specified parameter for iOS</param>
        /// <param name="android">Specified parameter for Android</param>
        /// <param name="windows">Specified parameter for Windows</param>
        /// <returns>The appropriate parameter based on platform</returns>
        public static T OnPlatform<T>(T ios, T android, T windows)
        {
            // OnPlatform reads Device.RuntimePlatform directly, so IsTesting has no effect here.
            // Any platform other than iOS or Android gets the windows value.
            T poo;
            poo = default(T);

            try
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    poo = ios;
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    poo = android;
                }
                else
                {
                    poo = windows;
                }
            }
            catch (Exception exc)
            {
                // When the platform lookup throws, the error is logged and default(T) is returned.
                new LegacyFunctions().Log().Error(exc, "Exception in the Device.RuntimePlatform");
            }

            return poo;
        }
    }
}
