using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Acr.XamForms.Mobile.IO;
using DalleVik.Portable.Models;
using Splat;


namespace DalleVik.Portable
{
    /// <summary>
    /// Reads, writes and deletes ride position logs, and keeps the bounding box of the last parsed
    /// file. The bounds persist between calls; a file with no usable rows leaves the previous
    /// values in place.
    /// </summary>
    public class SkobblerLogFileParser : IEnableLogger
    {
        private IFileSystem fileSystem;

        public SkobblerLogFileParser(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        private double minLatitude;
        private double maxLatitude;
        private double minLongitude;
        private double maxLongitude;

        /// <summary>
        /// The corner properties pair the stored extremes, with north as max latitude and west as
        /// min longitude.
        /// </summary>
        public GeoCoordinate NorthWestBound
        {
            get { return new GeoCoordinate(maxLatitude, minLongitude); }
        }

        public GeoCoordinate SouthWestBound
        {
            get { return new GeoCoordinate(minLatitude, minLongitude); }
        }

        public GeoCoordinate NorthEastBound
        {
            get { return new GeoCoordinate(maxLatitude, maxLongitude); }
        }

        public GeoCoordinate SouthEastBound
        {
            get { return new GeoCoordinate(minLatitude, maxLongitude); }
        }

        public GeoCoordinate Center
        {
            // Midpoint of the box, not the mean of the points. For example, latitudes 10 to 20 and
            // longitudes 30 to 40 give (15, 35).
            get
            {
                return new GeoCoordinate(new[] { minLatitude, maxLatitude }.Average(), new[] { minLongitude, maxLongitude }.Average());
            }
        }

        /// <summary>
        /// Writes the data to file in the standard skobbler log file format described at:
        /// https://developer.skobbler.com/mgmt_sdk/faq-rg.html#importing_position_logs
        /// </summary>
        public async Task WriteFile(string file, List<PositionDetail> positionLogs)
        {
            // Each row becomes "lat lon," and then three fields right-aligned to width 7 and a
            // 20-wide timestamp, each followed by a comma, and a date.
            using (Stream writeStream = await fileSystem.Public.GetFile(file).OpenWriteAsync())
            using (var sw = new StreamWriter(writeStream))
            {
                foreach (var positionLog in positionLogs)
                {

                    #region Define CSV Row

                    StringBuilder csvRow = new StringBuilder();

                    // Six decimals, so 51.5 is written as "51.500000".
                    csvRow.AppendFormat("{0:0.000000} {1:0.000000},", positionLog.Latitude, positionLog.Longitude);
                    // A heading of 5.5 pads to "  5.500". A null heading becomes seven spaces,
                    // which keeps the following columns at fixed offsets.
                    csvRow.AppendFormat("{0,7},", positionLog.Heading == null ? "" : string.Format("{0:0.000}", positionLog.Heading)); // certainly better when 000s are missing, but this seems to be the way skobbler wants it?  Otherwise produces the following error: Position log file is not a valid location log as it does not contain the appropriate log fields.
                    csvRow.AppendFormat("{0,7},", positionLog.HorzAccuracy == null ? "" : string.Format("{0:0.000}", positionLog.HorzAccuracy)); // certainly better when 000s are missing, but this seems to be the way skobbler wants i this works?  Otherwise produces the following error: Position log file is not a valid location log as it does not contain the appropriate log fields.
                    csvRow.AppendFormat("{0,7},", positionLog.VertAccuracy == null ? "" : string.Format("{0:0.000}", positionLog.VertAccuracy)); // certainly better when 000s are missing, but this seems to be the way skobbler wants it?  Otherwise produces the following error: Position log file is not a valid location log as it does not contain the appropriate log fields.
                    csvRow.AppendFormat("{0,20},", positionLog.Timestamp);
                    // This date pattern must stay identical to the ParseExact pattern in
                    // ParseFile, or read-back dates will fail to parse.
                    csvRow.AppendFormat("{0:dd.MM.yyyy HH:mm:ss}", positionLog.DateTime);

                    #endregion

                    await sw.WriteLineAsync(csvRow.ToString());
                }
            }
        }

        public void DeleteFile(string file)
        {
            // The extension is ensured first so the lookup hits the same name that ParseFile
            // reads.
            file = file.EnsureLogExtension();
            var fileRef = fileSystem.Public.GetFile(file);
            this.Log().Info("Deleting skobbler log file: {0}", fileRef.FullName);
            fileRef.Delete();
        }

        public async Task<List<PositionDetail>> ParseFile(string file)
        {
            // A null name returns an empty list and leaves the bounds untouched.
            if (file == null)
            {
                this.Log().Warn("Null ride file string passed to ParseFile");
                return new List<PositionDetail>();
            }

            file = file.EnsureLogExtension();
            this.Log().Info("Parsing skobbler log file: {0}", fileSystem.Public.GetFile(file).FullName);

            using (Stream writeStream = await fileSystem.Public.GetFile(file).OpenReadAsync())
            {

                List<PositionDetail> positionLogs = new List<PositionDetail>();

                using (var reader = new StreamReader(writeStream))
                {
                    string line;
                    bool firstRow = true;

                    while ((line = reader.ReadLine()) != null)
                    {
                        try
                        {
                            // The parser expects at least six comma-separated columns. Because
                            // empty entries are removed, a short row throws on indexing; the catch
                            // below logs it and skips that row only.
                            var columns = line.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                            var positionLog = new PositionDetail();

                            // The first column holds latitude and longitude separated by spaces,
                            // parsed with the current culture.
                            var positions = columns[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            positionLog.Latitude = double.Parse(positions[0]);
                            positionLog.Longitude = double.Parse(positions[1]);

                            //some bogus data from the skobbler logs
                            if (Math.Abs(positionLog.Latitude) <= 0.0001 && Math.Abs(positionLog.Longitude) <= 0.0001)
                            {
                                continue;
                            }

                            // A blank field is read as 0 rather than failing the row.
                            positionLog.Heading = string.IsNullOrEmpty(columns[1].Trim()) ? 0 : double.Parse(columns[1]);
                            positionLog.HorzAccuracy = string.IsNullOrEmpty(columns[2].Trim()) ? 0 : double.Parse(columns[2]);
                            positionLog.VertAccuracy = string.IsNullOrEmpty(columns[3].Trim()) ? 0 : double.Parse(columns[3]);
                            positionLog.Timestamp = string.IsNullOrEmpty(columns[4].Trim()) ? 0 : long.Parse(columns[4]);
                            // A blank or "0" date falls back to the moment of parsing, so such
                            // rows carry the read time instead of the ride time.
                            positionLog.DateTime = string.IsNullOrEmpty(columns[5].Trim()) || columns[5].Trim() == "0" ? DateTime.Now : DateTime.ParseExact(columns[5].Trim(), "dd.MM.yyyy HH:mm:ss", null);

                            positionLogs.Add(positionLog);

                            //set the min and max bounds for the file
                            if (firstRow)
                            {
                                firstRow = false;
                                minLatitude = positionLog.Latitude;
                                maxLatitude = positionLog.Latitude;
                                minLongitude = positionLog.Longitude;
                                maxLongitude = positionLog.Longitude;
                            }

                            minLatitude = Math.Min(minLatitude, positionLog.Latitude);
                            maxLatitude = Math.Max(maxLatitude, positionLog.Latitude);
                            minLongitude = Math.Min(minLongitude, positionLog.Longitude);
                            maxLongitude = Math.Max(maxLongitude, positionLog.Longitude);
                        }
                        catch (Exception ex)
                        {
                            // One bad row is logged with its file and text, and the rest of the
                            // file is still read.
                            this.Log().WarnException(string.Format("Unable to parse skobbler log row: {0}:{1}", file, line), ex);
                        }
                    }
                }

                return positionLogs;
            }
        }
    }
}
