/*
 * An image record with title, description, style, URL, scenery and extra JSON tokens, which ToDto
 * turns into a StockImageDto.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Models.DTOs.TrailApi;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class StockImage
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageStyle { get; set; }
        public string Url { get; set; }
        public string Scenery { get; set; }
        
        public IDictionary<string, JToken> ExtensionData { get; set; }

        /// <summary>
        /// ExtensionData is assigned by reference, so the DTO and this image share one dictionary;
        /// changes made through either show in both.
        /// </summary>
        public StockImageDto ToDto()
        {
            return new StockImageDto
            {
                Title = Title,
                Description = Description,
                ImageStyle = ImageStyle,
                Scenery = Scenery,
                ExtensionData = ExtensionData
            };
        }
    }
}
