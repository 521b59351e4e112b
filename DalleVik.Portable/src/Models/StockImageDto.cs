using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Models
{
    /// <summary>A stock image as the server sends it; members it does not name stay in ExtensionData.</summary>
    public class StockImageDto
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public string ImageStyle { get; set; }

        public string Scenery { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> ExtensionData { get; set; }

        public StockImage ToModel()
        {
            return new StockImage { Title = Title, Description = Description, ImageStyle = ImageStyle, Scenery = Scenery, ExtensionData = ExtensionData };
        }
    }
}
