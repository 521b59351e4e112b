/*
 * Wraps the Xamarin.Forms application's Properties dictionary so callers can check, set and remove
 * entries by key. Each method catches any exception, logs it through Splat and returns false
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.AppState
{
    public class AppCurrentProperties : IAppCurrentProperties, IEnableLogger
    {
        /// <summary>
        /// Hands out the live dictionary itself, so reads and writes made through it skip the
        /// logging and exception handling that the methods below add.
        /// </summary>
        public IDictionary<string, object> Properties => App.Current.Properties;

        public bool HasProperty(string propertyName)
        {
            var result = false;
            try
            {
                result = App.Current.Properties.ContainsKey(propertyName);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex);
            }

            return result;
        }

        public bool SetProperty(string propertyName, object value)
        {
            var result = false;
            try
            {
                // Indexer assignment adds a new key or overwrites an existing one, so setting a
                // key that is already present still returns true.
                App.Current.Properties[propertyName] = value;
                result = true;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex);
            }

            return result;
        }

        public bool RemoveProperty(string propertyName)
        {
            var result = false;
            try
            {

                // A key that is absent leaves result false without calling Remove.
                if (App.Current.Properties.ContainsKey(propertyName))
                {
                    result = App.Current.Properties.Remove(propertyName);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex);
            }

            return result;
        }
    }
}
