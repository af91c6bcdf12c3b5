/*
 * Reads a settings reply on top of the base Response fields and keeps "d" as an unparsed
 * hashtable; turning it back into JSON is not supported.
 */
using System;
using System.Collections;

public class SettingsResponse : Response
{
    public Hashtable gameSettingData;

    public SettingsResponse()
        : base()
    {
    }

    public override void FromJson(Hashtable json)
    {
        base.FromJson(json);

        if (json.Contains("d"))
        {
            // The cast throws InvalidCastException when "d" holds anything other than a JSON
            // object.
            gameSettingData = (Hashtable) json["d"];
        }
        if (json.Contains("z"))
        {
            // "z" goes straight into the static GameSettings.serverTime while parsing, not into
            // this response.
            GameSettings.serverTime = MiniJsonExtensions.GetInt32(json, "z");
        }
    }

    public override void ToJsonObject(Hashtable json)
    {
        throw new NotSupportedException();
    }
}
