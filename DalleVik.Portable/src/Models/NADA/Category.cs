/*
 * JSON shapes for category data read with Newtonsoft. Category maps each camel-case field through
 * its JsonProperty name, and CategoryResponse wraps the list of categories under a categories key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.NADA
{
    public class Category
    {
        [JsonProperty("orderPriority")]
        public int OrderPriority { get; set; }

        [JsonProperty("categoryType")]
        public int CategoryType { get; set; }

        [JsonProperty("categoryID")]
        public string CategoryID { get; set; }

        [JsonProperty("nadaCategoryName")]
        public string NadaCategoryName { get; set; }

        [JsonProperty("categoryDisplayName")]
        public string CategoryDisplayName { get; set; }

        [JsonProperty("nadaCategoryID")]
        public int NadaCategoryID { get; set; }

        #region Xamarin only

        /// <summary>
        /// String conversion yields the display name, so bound lists show it; null when that field
        /// was absent.
        /// </summary>
        public override string ToString()
        {
            return CategoryDisplayName;
        }

        #endregion

    }

    public class CategoryResponse
    {
        [JsonProperty("categories")]
        public List<Category> Categories { get; set; }
    }
}
