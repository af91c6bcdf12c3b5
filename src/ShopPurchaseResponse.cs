/*
 * Purchase reply from the server: adds sku, external SKU and transaction id to the code and
 * message that Response reads, with base.FromJson parsing those first.
 */
using System.Collections;

public class ShopPurchaseResponse : Response
{
    public string sku;
    public string externalSku;
    public string transactionId;

    public ShopPurchaseResponse()
        : base()
    {
    }

    /// <summary>
    /// maps fields from passed hashtable
    /// </summary>
    /// <param name="ht">ht is supplied by mini json parser</param>
    public ShopPurchaseResponse(Hashtable ht)
        : base(ht)
    {
    }

    public override void FromJson(Hashtable json)
    {
        base.FromJson(json);

        if (json.Contains("s"))
        {
            sku = (string)json["s"];
        }

        // Here "ex" is a string, unlike the int flag Price reads under the same key.
        if (json.Contains("ex"))
        {
            externalSku = (string)json["ex"];
        }

        if (json.Contains("i"))
        {
            transactionId = (string)json["i"];
        }
    }
}
