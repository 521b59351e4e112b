/*
 * Lists the entity colors and formats each one as a hex color string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Portable.Models
{
    public static class EntityColorExtensions
    {
        /// <summary>Every entity color, in declaration order.</summary>
        public static IEnumerable<EntityColor> GetColors()
        {
            return Enum.GetValues(typeof(EntityColor)).Cast<EntityColor>();
        }

        /// <summary>
        /// Writes the underlying integer as at least six uppercase hex digits after '#': 255 gives
        /// "#0000FF".
        /// </summary>
        public static string ToColorString(this EntityColor color) => $"#{(int)color:X6}";
    }
}
