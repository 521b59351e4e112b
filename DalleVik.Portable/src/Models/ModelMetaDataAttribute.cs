/*
 * Property attribute holding display metadata (title, units, decimal digits) and bounds for
 * generated sample values. Static helpers apply it to any object by reflection.
 * GetFormattedProperty reads one property through its attribute and formats the value with its
 * units. PopulateWithGeneratedData fills every public property, either with a sine wave between
 * the attribute's bounds or, when there are no usable bounds, with random values for a few
 * nullable types. All instances share one Random and one Stopwatch, so every sine-driven property
 * runs on the same clock.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using Splat;
using TinyIoC;

namespace DalleVik.Portable.Models
{
    [AttributeUsageAttribute(AttributeTargets.Property, Inherited = false)]
    public class ModelMetaDataAttribute : Attribute, IEnableLogger
    {
        static Random random = new Random();
        /// <summary>
        /// Started on the first sine value and never reset, so the wave's phase counts from that
        /// first call.
        /// </summary>
        static Stopwatch stopWatch = new Stopwatch();

        public ModelMetaDataAttribute([CallerMemberName] string propertyName = null)
        {
        }

        public string Title{ get; set;}

        public string Units{ get; set;}

        public int DigitsPrecision{ get; set;}

        public double FakeDataLowerBound{ get; set;}

        public double FakeDataUpperBound{ get; set;}

        public double FakeDataSecondsPerCycle{ get; set;}

        /// <summary>
        /// Throws InvalidOperationException when the named property carries no
        /// ModelMetaDataAttribute.
        /// </summary>
        public static string GetFormattedProperty(Type type, object someObject, string propertyName)
        {
            PropertyInfo prop = type.GetProperty(propertyName);
            var attr = prop.GetCustomAttribute<ModelMetaDataAttribute>();

            if (attr == null)
            {
                throw new InvalidOperationException("The type "+type+" is not decorated with ModelMetaDataAttribute.");
            }

            return attr.GetFormattedProperty(prop, someObject);
        }

        public static void PopulateWithGeneratedData(Type type, object someObject)
        {
            PropertyInfo[] properties = type.GetProperties();

            foreach (var property in properties)
            {
                // A failure on any one property is logged as a warning and the loop goes on to the
                // next.
                try
                {
                    ModelMetaDataAttribute attr = property.GetCustomAttribute<ModelMetaDataAttribute>();

                    // A missing attribute, or an upper bound at or below zero (including the unset
                    // default of 0), selects random data instead of the sine wave.
                    if (attr == null || attr.FakeDataUpperBound < double.Epsilon)
                    {
                        ApplyRandomData(property, someObject);
                    }
                    else
                    {
                        attr.SetNextSinusoidalFakeValue(property, someObject);
                    }
                }
                catch(Exception e)
                {
                    LogHost.Default.Warn("Bad data generation for: "+property.Name+" "+e.ToString());
                }
            }
        }

        private static void ApplyRandomData(PropertyInfo property, object someObject)
        {
            // Only int?, float?, bool? and char? get values here. Any other type, including
            // non-nullable ones, is left as it is. Next's upper bound is exclusive, so ints fall
            // in 0 to 1023 and floats in 0 up to 1000.
            if (property.PropertyType == typeof(int?))
            {
                property.SetValue(someObject, random.Next(0, 1024));
            }
            else if (property.PropertyType == typeof(float?))
            {
                property.SetValue(someObject, (float)random.NextDouble() * 1000f);
            }
            else if (property.PropertyType == typeof(bool?))
            {
                property.SetValue(someObject, Convert.ToBoolean(random.Next(0, 2)));
            }
            else if (property.PropertyType == typeof(char?))
            {
                // Produces character codes 65 through 84.
                property.SetValue(someObject, Convert.ToChar(random.Next(65, 85)));
            }
        }

        private string GetFormattedProperty(PropertyInfo property, object someObject)
        {
            if (property.PropertyType == typeof(int?) ||
                property.PropertyType == typeof(int))
            {
                return string.Format("{0}{1}", property.GetValue(someObject), Units).Trim();
            }
            else if (property.PropertyType == typeof(float?) ||
                property.PropertyType == typeof(float) ||
                property.PropertyType == typeof(double?) ||
                property.PropertyType == typeof(double))
            {
                // DigitsPrecision is spliced into the format string. With 2, a value of 3.14159
                // and Units "m", the result is "3.14m".
                return string.Format("{0:f" + DigitsPrecision + "}{1}", property.GetValue(someObject), Units).Trim();
            }
            else if (property.PropertyType == typeof(char))
            {
                return string.Format("{0}{1}", property.GetValue(someObject), Units).Trim();
            }
            else
            {
                // Types with no formatting rule, including char?, get the raw value followed by
                // the literal "no-format-info", without units.
                return string.Format("{0}no-format-info", property.GetValue(someObject)).Trim();
            }
        }

        void SetNextSinusoidalFakeValue(PropertyInfo property, object someObject)
        {
            var sinusoidalFakeValue = GetNextSinusoidalFakeValue();

            if (property.PropertyType == typeof(int?) ||
                property.PropertyType == typeof(int))
            {
                // Convert.ToInt32 rounds to the nearest integer with halves going to even, so 20.5
                // becomes 20.
                property.SetValue(someObject, Convert.ToInt32(sinusoidalFakeValue));
            }
            else if (property.PropertyType == typeof(float?) ||
                property.PropertyType == typeof(float))
            {
                property.SetValue(someObject, Convert.ToSingle(sinusoidalFakeValue));
            }
            else if (property.PropertyType == typeof(double?) ||
                property.PropertyType == typeof(double))
            {
                property.SetValue(someObject, Convert.ToDouble(sinusoidalFakeValue));
            }
        }

        double GetNextSinusoidalFakeValue()
        {
            if (!stopWatch.IsRunning)
            {
                stopWatch.Start();
            }

            // With bounds 10 and 30 the mean is 20 and the amplitude 10. The value then swings
            // between 10 and 30, repeating every FakeDataSecondsPerCycle seconds of stopwatch
            // time.
            var mean = (FakeDataUpperBound + FakeDataLowerBound) / 2.0;
            var amplitude = 0.5 * (FakeDataUpperBound - FakeDataLowerBound);
            double retval = 0.0;

            try
            {
                retval = amplitude * Math.Sin(2 * Math.PI * stopWatch.Elapsed.TotalSeconds / FakeDataSecondsPerCycle) + mean;
            }
            catch(Exception e)
            {
                this.Log().Warn("Error in GetNextSinusoidalFakeValue: "+e.ToString());
            }
            // If the calculation throws, a warning is logged and 0.0 is returned.
            return retval;
        }
    }
}
