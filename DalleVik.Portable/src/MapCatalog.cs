/*
 * Holds a map catalog as plain in-memory data, with no logic beyond storing and returning values.
 * The root class keeps two version strings, a list of map packages, a flat list of regions with
 * sub-regions, and a world tree. The tree runs from continents to countries, then to states and
 * cities, and ends with cities as leaves. Every constructor is empty, so each string and list
 * starts as null until a caller assigns it. Setters store the given reference as is, so callers
 * and the catalog share the same list objects.
 */
using System;
using System.Collections.Generic;
namespace DalleVik.Portable
{
    /// <summary>
    /// Root object of the catalog. The nested classes below only describe its parts, and none of
    /// them refers back to it.
    /// </summary>
    public class MapCatalog
    {
        /// <summary>
        /// Top of the geographic tree, reached through the catalog's World property. It holds only
        /// the continent list.
        /// </summary>
        public class Globe
        {
            /// <summary>
            /// Stays null until Continents is set, so code walking the tree must check for null at
            /// this level and at each level below.
            /// </summary>
            private List<MapCatalog.Continent> _Continents;
            
            public Globe()
            {
            }
            
            public List<MapCatalog.Continent> Continents
            {
                get
                {
                    List<MapCatalog.Continent> result;
                    result = this._Continents;
                    return result;
                }
                set
                {
                    this._Continents = value;
                }
            }
        }
        
        /// <summary>
        /// Leaf of the region list that holds only a code. Nothing here ties a sub-region to any
        /// node in the Globe tree.
        /// </summary>
        public class SubRegion
        {
            private string _SubRegionCode;
            
            public SubRegion()
            {
            }
            
            public string SubRegionCode
            {
                get
                {
                    string result;
                    result = this._SubRegionCode;
                    return result;
                }
                set
                {
                    this._SubRegionCode = value;
                }
            }
        }
        
        /// <summary>
        /// Region entry in the catalog's flat Regions list, separate from the continent and country
        /// tree. It pairs a code with its sub-regions.
        /// </summary>
        public class Region
        {
            private string _RegionCode;
            /// <summary>
            /// Null until assigned, because the empty constructor does not create a list.
            /// </summary>
            private List<MapCatalog.SubRegion> _SubRegions;
            
            public Region()
            {
            }
            
            public string RegionCode
            {
                get
                {
                    string result;
                    result = this._RegionCode;
                    return result;
                }
                set
                {
                    this._RegionCode = value;
                }
            }
            
            public List<MapCatalog.SubRegion> SubRegions
            {
                get
                {
                    List<MapCatalog.SubRegion> result;
                    result = this._SubRegions;
                    return result;
                }
                set
                {
                    this._SubRegions = value;
                }
            }
        }
        
        /// <summary>
        /// Leaf of the geographic tree that holds only a code string. It can sit under a Country
        /// directly or under a State.
        /// </summary>
        public class City
        {
            private string _CityCode;
            
            public City()
            {
            }
            
            public string CityCode
            {
                get
                {
                    string result;
                    result = this._CityCode;
                    return result;
                }
                set
                {
                    this._CityCode = value;
                }
            }
        }
        
        /// <summary>
        /// Middle level between Country and City. Its city list has the same type as the one
        /// Country holds directly.
        /// </summary>
        public class State
        {
            private string _StateCode;
            /// <summary>
            /// Named for codes but holds City objects, each of which carries its own CityCode.
            /// </summary>
            private List<MapCatalog.City> _CityCodes;
            
            public State()
            {
            }
            
            public string StateCode
            {
                get
                {
                    string result;
                    result = this._StateCode;
                    return result;
                }
                set
                {
                    this._StateCode = value;
                }
            }
            
            public List<MapCatalog.City> CityCodes
            {
                get
                {
                    List<MapCatalog.City> result;
                    result = this._CityCodes;
                    return result;
                }
                set
                {
                    this._CityCodes = value;
                }
            }
        }
        
        /// <summary>
        /// A country can list cities in two ways: directly through CityCodes, and inside each State
        /// through StateCodes. This class does not link, merge or remove duplicates between the
        /// two, so a full city walk must read both.
        /// </summary>
        public class Country
        {
            private string _CountryCode;
            /// <summary>
            /// Direct city list, which can be used alongside or instead of the state list below.
            /// Either list may be null.
            /// </summary>
            private List<MapCatalog.City> _CityCodes;
            /// <summary>
            /// Holds State objects despite the name. Each State has its own city list.
            /// </summary>
            private List<MapCatalog.State> _StateCodes;
            
            public Country()
            {
            }
            
            public string CountryCode
            {
                get
                {
                    string result;
                    result = this._CountryCode;
                    return result;
                }
                set
                {
                    this._CountryCode = value;
                }
            }
            
            public List<MapCatalog.City> CityCodes
            {
                get
                {
                    List<MapCatalog.City> result;
                    result = this._CityCodes;
                    return result;
                }
                set
                {
                    this._CityCodes = value;
                }
            }
            
            public List<MapCatalog.State> StateCodes
            {
                get
                {
                    List<MapCatalog.State> result;
                    result = this._StateCodes;
                    return result;
                }
                set
                {
                    this._StateCodes = value;
                }
            }
        }
        
        /// <summary>
        /// Level between Globe and Country. It holds a code and the countries under it.
        /// </summary>
        public class Continent
        {
            private string _ContinentCode;
            private List<MapCatalog.Country> _Countries;
            
            public Continent()
            {
            }
            
            public string ContinentCode
            {
                get
                {
                    string result;
                    result = this._ContinentCode;
                    return result;
                }
                set
                {
                    this._ContinentCode = value;
                }
            }
            
            public List<MapCatalog.Country> Countries
            {
                get
                {
                    List<MapCatalog.Country> result;
                    result = this._Countries;
                    return result;
                }
                set
                {
                    this._Countries = value;
                }
            }
        }
        
        /// <summary>
        /// Backing fields for the root properties. All of them are null after construction.
        /// </summary>
        private List<MapCatalog.Region> _Regions;
        private string _Version;
        /// <summary>
        /// Elements are MapPackage objects. The getter returns this list itself, so changes a
        /// caller makes to it show in the catalog.
        /// </summary>
        private List<MapPackage> _Packages;
        /// <summary>
        /// Kept apart from _Version. This class never compares or parses either string.
        /// </summary>
        private string _XmlVersion;
        private MapCatalog.Globe _World;
        
        /// <summary>
        /// Creates no lists, so a newly built catalog has null Regions, Packages and World rather
        /// than empty ones.
        /// </summary>
        public MapCatalog()
        {
        }
        
        public List<MapCatalog.Region> Regions
        {
            get
            {
                List<MapCatalog.Region> result;
                result = this._Regions;
                return result;
            }
            set
            {
                this._Regions = value;
            }
        }
        
        public string Version
        {
            get
            {
                string result;
                result = this._Version;
                return result;
            }
            set
            {
                this._Version = value;
            }
        }
        
        /// <summary>
        /// Assigning a list replaces the reference outright. Any list held before is dropped, and
        /// the new list is not copied.
        /// </summary>
        public List<MapPackage> Packages
        {
            get
            {
                List<MapPackage> result;
                result = this._Packages;
                return result;
            }
            set
            {
                this._Packages = value;
            }
        }
        
        /// <summary>
        /// A plain string with no format check. It is separate from Version.
        /// </summary>
        public string XmlVersion
        {
            get
            {
                string result;
                result = this._XmlVersion;
                return result;
            }
            set
            {
                this._XmlVersion = value;
            }
        }
        
        /// <summary>
        /// Entry point to the continent, country, state and city tree. It is null until a Globe is
        /// assigned.
        /// </summary>
        public MapCatalog.Globe World
        {
            get
            {
                MapCatalog.Globe result;
                result = this._World;
                return result;
            }
            set
            {
                this._World = value;
            }
        }
    }
}
