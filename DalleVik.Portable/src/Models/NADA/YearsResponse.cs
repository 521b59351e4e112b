/*
 * Holds years as strings; no attribute, so the serializer's default name mapping applies.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.NADA
{
    public class YearsResponse
    {
        public List<string> Years { get; set; }
    }
}
