/*
 * Decodes a string in the encoded polyline format into a list of [latitude, longitude] pairs in
 * degrees. Each coordinate is a variable-length run of 5-bit groups stored as printable
 * characters. Each value is zigzag-encoded and is a delta from the previous point, so running
 * totals carry across the loop and are divided by 100000 for each point.
 */
using DalleVik.Portable.Exceptions;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Services
{
    public class PolylineHelper
    {
        public static IEnumerable<double[]> DecodePolyline(string encodedPoints)
        {
            // Null, empty or whitespace input throws instead of returning an empty list.
            if (string.IsNullOrWhiteSpace(encodedPoints))
            {
                throw new ArgumentNullException(nameof(encodedPoints));
            }

            var poly = new List<double[]>();
            var polylineChars = encodedPoints.ToCharArray();
            var index = 0;

            var currentLat = 0;
            var currentLng = 0;
            int next5Bits;
            int sum;
            int shifter;

            while (index < polylineChars.Length)
            {
                // calculate next latitude
                sum = 0;
                shifter = 0;

                do
                {
                    // Subtracting 63 maps the character back to 6 bits. The low 5 bits are data,
                    // added least significant group first, and 32 marks that another group
                    // follows. Example: 'A' (65) gives 2, with no continuation.
                    next5Bits = polylineChars[index++] - 63;

                    sum |= (next5Bits & 31) << shifter;

                    shifter += 5;
                }
                while (next5Bits >= 32 && index < polylineChars.Length);

                // Stops when the string ends right after a latitude, so a trailing latitude
                // without a longitude adds no point.
                if (index >= polylineChars.Length)
                    break;

                // Zigzag decoding: an even sum gives a positive half, and an odd sum gives the
                // bitwise-negated half. Examples: 2 gives +1, 1 gives -1, 3 gives -2.
                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                //calculate next longitude
                sum = 0;
                shifter = 0;
                do
                {
                    next5Bits = polylineChars[index++] - 63;

                    sum |= (next5Bits & 31) << shifter;

                    shifter += 5;

                }
                while (next5Bits >= 32 && index < polylineChars.Length);

                // A longitude that ends exactly at the string end is kept. Only one cut off
                // mid-value, with the continuation bit still set, is dropped.
                if (index >= polylineChars.Length && next5Bits >= 32)
                    break;

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                // The totals are in units of 0.00001 degree, so a delta of +1 moves the point by
                // 0.00001 degrees.
                var lat = Convert.ToDouble(currentLat) / 100000.0;
                var lon = Convert.ToDouble(currentLng) / 100000.0;

                poly.Add(new[] { lat, lon });
            }

            return poly;
        }   
    }
}
