/*
 * Index row for a dealer location. The PrimaryKey attribute makes Guid the key of the SQLite table
 * row.
 */
using System;
using Akavache.Sqlite3.Internal;

namespace DalleVik.Portable.Models
{
    public class DealerIndex
    {
        [PrimaryKey]
        public string Guid { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Id { get; set; }
    }
}
