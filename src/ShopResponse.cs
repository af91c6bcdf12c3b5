using System.Collections;

public class ShopResponse : Response
{
    public Product[] products;
    public int time;
    public int error_code;

    public ShopResponse()
        : base()
    {
    }

    /// <summary>
    /// maps fields from passed hashtable
    /// </summary>
    /// <param name="ht">ht is supplied by mini json parser</param>
    public ShopResponse(Hashtable ht)
        : base(ht)
    {
    }

    public override void FromJson(Hashtable json)
    {
        base.FromJson(json);

        if (json.Contains("d"))
        {
            products = MiniJsonExtensions.toArray<Product>((ArrayList)json["d"]);
        }

        // "z" becomes time here, while SettingsResponse writes "z" to GameSettings.serverTime.
        if (json.Contains("z"))
        {
            time = (int)json["z"];
        }

        // "e" is kept apart from the response code.
        if(json.Contains("e"))
        {
            error_code = (int)json["e"];
        }
    }
}
