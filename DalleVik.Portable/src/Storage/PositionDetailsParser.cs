/*
 * Turns lines of a position log into PositionDetail records, one per line, by splitting on
 * comma-space into positional fields. The first field holds space-separated latitude, longitude
 * and optional elevation; later fields hold heading, horizontal and vertical accuracy and a UTC
 * timestamp. Missing or unreadable numbers become zero, and a line without usable coordinates
 * yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using Splat;

namespace DalleVik.Portable.Storage
{
    public class PositionDetailsParser : IEnableLogger
    {
        public PositionDetailsParser(FlatFileLogRepository repository)
        {
            LogRepository = repository;
        }

        public FlatFileLogRepository LogRepository { get;  private set; }

        public async Task<List<PositionDetail>> ParseFile(string logPath)
        {
            // Hands the row parser to the log repository; a null result from the repository
            // becomes a null list rather than an empty one.
            return (await LogRepository.ParseFile(logPath, line => ParseLogFileRowOrNull(line)))?.ToList();
        }

        public static PositionDetail ParseLogFileRowOrNull(string line)
        {
            var loc = new PositionDetail();    

            // StringSplitOptions.None keeps empty fields so each value stays at its fixed index.
            var splittedLine = line.Split(new[] { ", " }, StringSplitOptions.None);

            // handle COORDINATES
            {
                // splitting coordinates
                var splittedCoordinates = splittedLine[0]
                            .Replace(',','.')
                            .Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries)
                            .ToArray();

                if (splittedCoordinates.Length < 2)
                {
                    // this line is not parsable
                    return null;
                }

                // A first field such as "59,91 10,75" becomes "59.91 10.75", since only
                // comma-space was split on; with no third part Elevation stays zero.
                loc.Latitude = ParseDoubleOrZero(splittedCoordinates, 0);
                loc.Longitude = ParseDoubleOrZero(splittedCoordinates, 1);
                loc.Elevation = ParseDoubleOrZero(splittedCoordinates, 2);
                
                // Coordinates within 0.0001 of zero on both axes count as no fix, for example "0
                // 0" or a pair whose parts failed to parse and fell back to zero.
                if (Math.Abs(loc.Latitude) <= 0.0001 && Math.Abs(loc.Longitude) <= 0.0001)
                {
                    // this line is not parsable
                    return null;
                }
            }

            // handle COURSE 
            loc.Heading = ParseDoubleOrZero(splittedLine, 1);

            // handle HorizontalAccuracy 
            loc.HorzAccuracy = ParseDoubleOrZero(splittedLine, 2);

            // handle VerticalAccuracy 
            loc.VertAccuracy = ParseDoubleOrZero(splittedLine, 3);

            // handle Time in UTC (with porting from old format)
            if (splittedLine.Count() > 4 && DateTime.TryParseExact(splittedLine[4], "dd.MM.yyyy HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeUniversal, out var utcTime))
            {
                // AssumeUniversal alone returns the time converted to local, so ToUniversalTime
                // brings it back to UTC.
                loc.DateTime = utcTime.ToUniversalTime();
            }
            else if(splittedLine.Count() > 5 && DateTime.TryParseExact(splittedLine[5], "dd.MM.yyyy HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeUniversal, out utcTime))
            {
                loc.DateTime = utcTime.ToUniversalTime();
            }
            else
            {
                loc.DateTime = null;
            }

            return loc;
        }

        private static double ParseDoubleOrZero(string[] fields, int index)
        {
            if (fields.Length > index)
            {
                // Commas become dots before parsing with the invariant culture, so "12,5" and
                // "12.5" both give 12.5.
                if (double.TryParse(fields[index].Replace(',', '.'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var result))
                {
                    return result;
                }
            }
            return 0D;
        }
    }
}
