/*
 * Item is one receipt or invoice line whose JSON keys are fixed by the JsonProperty attributes, so
 * renaming a C# property does not change the wire format. ItemsCover wraps a response holding a
 * success value and an array of such items.
 */
using Newtonsoft.Json;

namespace EFaktureLinkRS.Models
{
    public class Item
    {
        [JsonProperty("gtin")]
        public string Gtin { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("quantity")]
        public double Quantity { get; set; }  // Number -> double

        [JsonProperty("total")]
        public double Total { get; set; }

        [JsonProperty("unitPrice")]
        public double UnitPrice { get; set; } // Number -> double

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("labelRate")]
        public double LabelRate { get; set; } // Number -> double

        [JsonProperty("taxBaseAmount")]
        public double TaxBaseAmount { get; set; } // Number -> double

        [JsonProperty("vatAmount")]
        public double VatAmount { get; set; } // Number -> double
    }

    internal class ItemsCover
    {
        [JsonProperty("success")]
        public string Success { get; set; }

        [JsonProperty("items")]
        public Item[] Items { get; set; }
    }
}
