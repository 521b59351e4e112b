namespace DalleVik.Portable
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /* Paquetes
     * {
        "PackageCode": "cntrl",
        "Elevation":
            {
                "File": "Maps/MapElevations/MapElevation_cntrl.zip",
                "Size": 31365,
                "UnzipSize": 1579070
            },
        "Type": 1,
        "Languages":
            [
                {"TlName": "Nederlands", "LngCode": "nl"},
                {"TlName": "English", "LngCode": "en"},
                {"TlName": "Português (Brasil)", "LngCode": "pt"},
                {"TlName": "Русский", "LngCode": "ru"},
                {"TlName": "Italiano", "LngCode": "it"},
                {"TlName": "Türkçe", "LngCode": "tr"},
                {"TlName": "Deutsch",  "LngCode": "de"},
                {"TlName": "Español", "LngCode": "es"},
                {"TlName": "Français", "LngCode": "fr"}
            ],
        "Bbox": {
                    "LatMin": 36.3,
                    "LatMax": 37.48,
                    "LongMin": 32.48,
                    "LongMax": 33.69
                },
        "SkmSize": 48466839,
        "File": "Maps/MapPackages/MapPackage_cntrl_100_skmmgr.zip",
        "NbZip": "100",
        "UnzipSize": 95709991,
        "Texture": {
                "TexturesBigFile": "Maps/MapTextures/MapTexture_cntrl_100_skmmgr.zip",
                "UnzipSize": 31493156,
                "Size": 1307283,
                "File": "Maps/MapTextures/MapTexture_overview_cntrl_100_skmmgr.zip",
                "SizeBigFile": 0
            },
        "Size": 53338834
      }
      */
    public class MapPackage
    {
        public string PackageCode { get; set; }

        public MapPackage.ElevationData Elevation { get; set; }

        public int Type { get; set; }

        public List<MapPackage.Language> Languages { get; set; }

        public MapPackage.Bounds Bbox { get; set; }

        public long SkmSize { get; set; }

        public string File { get; set; }

        /// <summary>
        /// Kept as text, matching the quoted "100" in the sample JSON; the same value appears
        /// inside the archive file names.
        /// </summary>
        public string NbZip { get; set; }

        public long UnzipSize { get; set; }

        public MapPackage.TextureData Texture { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// Returns the English name whatever other languages the package lists.
        /// </summary>
        public string Name()
        {
            // First throws InvalidOperationException when no entry has LngCode "en", and
            // ArgumentNullException when Languages is null. The match is case-sensitive, so "EN"
            // is not found, and with several "en" entries the earliest in the list wins.
            return Languages.First(l => l.LngCode == "en").TlName;
        }

        public class ElevationData
        {
            public string File { get; set; }
            public long Size { get; set; }
            public long UnzipSize { get; set; }
        }

        public class Language
        {
            public string TlName { get; set; }

            public string LngCode { get; set; }
        }

        public class Bounds
        {
            public double LatMin { get; set; }

            public double LatMax { get; set; }

            public double LongMin { get; set; }

            public double LongMax { get; set; }
        }

        public class TextureData
        {
            public string TexturesBigFile { get; set; }

            public long UnzipSize { get; set; }

            public long Size { get; set; }

            public string File { get; set; }

            /// <summary>
            /// In the sample this is 0 while TexturesBigFile still names an archive, so zero does
            /// not mean there is no big file.
            /// </summary>
            public long SizeBigFile { get; set; }
        }
    }
}
