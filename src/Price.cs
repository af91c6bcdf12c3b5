/*
 * Price and PriceItem convert between short-key JSON hashtables and fields; Price holds a list of
 * PriceItem built from its "it" array through MiniJsonExtensions, and any key absent from the
 * input leaves that field's previous value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

#region Price

public class Price : JsonInterface
{
    public bool isExternal;
    public List<PriceItem> items = new List<PriceItem>();

    public Price() : base()
    {
    }

    public override void FromJson(Hashtable json)
    {
        if (json.Contains("ex"))
        {
            // Read as an int flag: any value of 1 or more marks the price external, and
            // ToJsonObject writes it back as 1 or 0.
            isExternal = (int) json["ex"] >= 1;
        }
        if (json.Contains("it"))
        {
            items = MiniJsonExtensions.toList<PriceItem>((ArrayList) json["it"]);
        }
    }

    public override void ToJsonObject(Hashtable json)
    {
        json["ex"] = isExternal ? 1 : 0;
        json["it"] = items;
    }
}

#endregion

#region PriceItem

public class PriceItem : JsonInterface
{
    /// <summary>
    /// Stays empty when the input has no "s" key.
    /// </summary>
    public string sku = string.Empty;
    public float quantity;

    public PriceItem() : base()
    {
    }

    public override void FromJson(Hashtable json)
    {
        if (json.Contains("s"))
        {
            sku = (string) json["s"];
        }
        if (json.Contains("q"))
        {
            quantity = MiniJsonExtensions.GetFloat(json, "q");
        }
    }

    public override void ToJsonObject(Hashtable json)
    {
        json["s"] = sku;
        json["q"] = quantity;
    }
}

#endregion
