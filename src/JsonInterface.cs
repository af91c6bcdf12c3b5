using System.Collections;

/// <summary>
/// An object that reads itself from a MiniJSON hashtable and writes itself into one.
/// </summary>
public abstract class JsonInterface
{
    public JsonInterface()
    {
    }

    public JsonInterface(Hashtable json)
    {
        FromJson(json);
    }

    public abstract void FromJson(Hashtable json);

    public abstract void ToJsonObject(Hashtable json);
}
