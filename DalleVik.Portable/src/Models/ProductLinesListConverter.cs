/*
 * Turns a list of product-line codes into ProductLine records by looking each code up in a fixed
 * table. The table also gives each line a display name and a preferred app.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class ProductLine
    {
        public ProductLine()
        {
        }

        public ProductLine(string name, string displayName, AppSku preferredApp)
        {
            Name = name;
            DisplayName = displayName;
            PreferredApp = preferredApp;
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public AppSku PreferredApp { get; set; }
    }

    public static class ProductLinesListConverter
    {
        private static Dictionary<string, ProductLine> productLinesByCode = new Dictionary<string, ProductLine>
        {
            { "SNO", new ProductLine("SNO", "Snowmobile", AppSku.SNO) },
            { "TSL", new ProductLine("TSL", "Timbersled", AppSku.SNO) },
            { "ATV", new ProductLine("ATV", "ATV", AppSku.ORV) },
            { "GEN", new ProductLine("GEN", "General", AppSku.ORV) },
            { "RGR", new ProductLine("RGR", "Ranger", AppSku.ORV) },
            { "RZR", new ProductLine("RZR", "RZR", AppSku.ORV) },
            { "LEV", new ProductLine("LEV", "GEM", AppSku.GEM) },
            { "IND", new ProductLine("IND", "Indian", AppSku.IND) },
            { "VIC", new ProductLine("VIC", "Victory", AppSku.VIC) },
            { "SLG", new ProductLine("SLG", "Slingshot", AppSku.SLG) }
        };

        /// <summary>
        /// Each code is matched case-sensitively, and unknown codes are dropped while the remaining
        /// order is kept. For example, ["RZR", "XYZ", "SNO"] gives RZR then Snowmobile. A repeated
        /// code adds the same instance twice. The results are the table's own objects, so changing
        /// one changes later results. A null list or a null code throws.
        /// </summary>
        public static List<ProductLine> ConvertProductLinesList(List<string> productCodes)
        {
            var result = new List<ProductLine>();
            foreach (var productCode in productCodes)
            {
                if (productLinesByCode.TryGetValue(productCode, out var productLine))
                {
                    result.Add(productLine);
                }
            }
            return result;
        }
    }
}
