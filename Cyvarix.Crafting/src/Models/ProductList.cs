using System.Collections.Generic;
using System.Linq;

namespace Cyvarix.Crafting.Models;

/// <summary>
/// The accessory upsell list (ProductList.json): each product with its texts per region and the
/// number of uses after which it should be replaced.
/// </summary>
public class ProductList
{
    public string Content { get; set; }
    public List<Product> Products { get; set; } = new();

    // Reminder thresholds per kind of accessory: the replace interval the list gives a mat, the basic
    // blade and the rotary blade.
    public int MatThreshold => Interval("12_12_standard");
    public int BasicBladeThreshold => Interval("basic_blade");
    public int RotaryBladeThreshold => Interval("rotary_blade");

    int Interval(string productId) => Products?.FirstOrDefault(p => p.Product_ID == productId)?.replace_interval ?? int.MaxValue;
}

public class Product
{
    public string Product_ID { get; set; }
    public List<ProductRegion> Region { get; set; } = new();
    public int replace_interval { get; set; }
}

public class ProductRegion
{
    public string Name { get; set; }
    [Newtonsoft.Json.JsonProperty("country_code")]
    public string CountryCode { get; set; }
    public string Image { get; set; }
    public string Link { get; set; }
    public string LinkDescription { get; set; }
    public string ButtonText { get; set; }
    public string Headline { get; set; }
    public string Body { get; set; }
    public string Locale { get; set; }
}
