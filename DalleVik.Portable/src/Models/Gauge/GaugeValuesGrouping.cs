/*
 * Groups gauge values under a name and an image so they can be shown as one section.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Gauge
{
    public class GaugeValuesGrouping
    {
        public string Name { get; set; } = string.Empty;

        public List<IGaugeValues> GaugeValues { get; protected set; } = new List<IGaugeValues>();

        public string ImageSource { get; set; } = string.Empty;

        public double ImageOpacity { get; set; } = 1;


        /// <summary>
        /// Appends in order without removing duplicates.
        /// </summary>
        public void AddRange(IEnumerable<IGaugeValues> values)
        {
            GaugeValues.AddRange(values);
        }

        /// <summary>
        /// Resets the name, the image and the list, but leaves ImageOpacity as it was.
        /// </summary>
        public void Clear()
        {
            Name = string.Empty;
            ImageSource = string.Empty;
            this.GaugeValues.Clear();
        }
    }
}
