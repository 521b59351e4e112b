/*
 * The model form of a search result: its search type, name, address, and extra data held in a
 * string-keyed dictionary.
 */
using DalleVik.Portable.Models.DTOs.Search;
using Newtonsoft.Json;
using DalleVik.Portable.Converters;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public interface ISearchProperties
    {
        SearchTypeEnum SearchType { get; set; }
        string Name { get; set; }
        Address Address { get; set; }
        IDictionary<string, object> ExtendedData { get; set; }
    }
}
