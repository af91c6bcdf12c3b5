/*
 * Item, Product and ProductsCache map a product catalog between short-key JSON hashtables and
 * fields. ProductsCache.FromJson hands its "d" array to MiniJsonExtensions.toArray for Product,
 * and Product hands its "it" and "pr" arrays to toList for Item and Price, whose own FromJson
 * reads the PriceItem entries. Once parsed, GetBySKU finds a product and GetItemsSKU lists the
 * SKUs of that product's external prices.
 */
using System;
using System.Collections;
using System.Collections.Generic;

#region Item

public class Item : JsonInterface
{
    public string sku;
    public int quantity;

    public Item()
        : base()
    {
    }

    public override void FromJson(Hashtable json)
    {
        if (json.Contains("s"))
        {
            sku = (string)json["s"];
        }
        if (json.Contains("q"))
        {
            // Cast straight to int, unlike PriceItem, which reads its quantity with GetFloat.
            quantity = (int) json["q"];
        }
    }

    public override void ToJsonObject(Hashtable json)
    {
        json["s"] = sku;
        json["q"] = quantity;
    }
}

#endregion

#region Product

public class Product : JsonInterface
{
    public string sku;
    public List<Item> items;
    public string title = string.Empty;
    public string subTitle = string.Empty;
    public string description = string.Empty;
    public string image = string.Empty;

    /// <summary>
    /// Starts as an empty list so the externalPrice check in FromJson works when "pr" is absent;
    /// items and categories stay null in that case.
    /// </summary>
    public List<Price> prices = new List<Price>();
    public int bundleUID;
    public List<string> categories;
    public string price_currency;

    /// <summary>
    /// Derived in FromJson from the first price and not written by ToJsonObject.
    /// </summary>
    public PriceItem externalPrice;

    public int qty; //max number of times item can be purchased

    public Product() : base()
    {
    }

    public override void FromJson(Hashtable json)
    {

        if (json.Contains("s"))
        {
            sku = (string) json["s"];
        }
        if (json.Contains("it"))
        {
            items = MiniJsonExtensions.toList<Item>((ArrayList) json["it"]);
        }
        if (json.Contains("pr"))
        {
            prices = MiniJsonExtensions.toList<Price>((ArrayList) json["pr"]);
        }
        if (json.Contains("tl"))
        {
            title = (string) json["tl"];
        }
        if (json.Contains("ts"))
        {
            subTitle = (string) json["ts"];
        }
        if (json.Contains("ds"))
        {
            description = (string) json["ds"];
        }
        if (json.Contains("im"))
        {
            image = (string) json["im"];
        }
        if (json.Contains("ab"))
        {
            bundleUID = MiniJsonExtensions.GetInt32(json, "ab");
        }
        if (json.Contains("ct"))
        {
            categories = MiniJsonExtensions.asList<string>((ArrayList) json["ct"]);
        }
        if (json.Contains("q"))
        {
            qty = (int) json["q"];
        }
        // Without prices, or a first price without items, there is no externalPrice; else it is
        // that price's first item whether or not it is external. E.g. pr
        // [{ex:1,it:[{s:"a",q:0.99}]}] gives sku "a", quantity 0.99.
        if (prices.Count > 0 && prices[0].items.Count > 0)
        {
            externalPrice = prices[0].items[0];
        }
        else
        {
            externalPrice = null;
        }

    }

    /// <summary>
    /// Writes every field except price_currency and externalPrice, null lists included, under the
    /// same keys FromJson reads.
    /// </summary>
    public override void ToJsonObject(Hashtable json)
    {
        json["s"] = sku;
        json["it"] = items;
        json["pr"] = prices;
        json["tl"] = title;
        json["ts"] = subTitle;
        json["ds"] = description;
        json["im"] = image;
        json["ab"] = bundleUID;
        json["ct"] = categories;
        json["q"] = qty;
    }

    /// <summary>
    /// Collects the SKU of each item in each external price, in order and keeping duplicates;
    /// non-external prices are skipped. E.g. prices [{ex:0,it:[a]},{ex:1,it:[b,c]}] give ["b","c"],
    /// and no external prices give an empty array.
    /// </summary>
    public string[] GetItemsSKU()
    {
        List<String> productskus = new List<string>();

        foreach (Price priceType in prices)
        {
            if (priceType.isExternal)
            {
                foreach (PriceItem productPriceItem in priceType.items)
                {
                    productskus.Add(productPriceItem.sku);
                }
            }
        }

        return productskus.ToArray();
    }
}
#endregion

#region ProductsCache

public class ProductsCache : JsonInterface
{
    /// <summary>
    /// Neither FromJson nor ToJsonObject touches this field.
    /// </summary>
    public int lastUpdate;
    public Product[] products;

    public ProductsCache() : base()
    {
    }

    /// <summary>
    /// Linear scan returning the first product whose sku matches, or null; products must have been
    /// set by FromJson first, since a null array makes the loop throw.
    /// </summary>
    public Product GetBySKU(string sku)
    {
        foreach (Product p in products)
        {
            if (p.sku == sku)
            {
                return p;
            }
        }

        return null;
    }

    public override void FromJson(Hashtable json)
    {
        if (json.Contains("d"))
        {
            products = MiniJsonExtensions.toArray<Product>((ArrayList) json["d"]);
        }
    }

    public override void ToJsonObject(Hashtable json)
    {
        json["d"] = products;
    }
}
#endregion
