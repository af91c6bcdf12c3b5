using System.Collections;
using UnityEngine;

/// <summary>
/// Tuning values. A key missing from the JSON keeps the field's current value, so the defaults here
/// stay in force.
/// </summary>
public class GameSettingsData : JsonInterface
{
    public float pressTileHintTime = 0.3f;
    /// <summary>
    /// Has no default, so it stays 0 unless the JSON supplies it.
    /// </summary>
    public float fillPersentTimed;
    public float fillPersentEndless = 45f;
    public float fillStartPersentTimed;
    public float fillStartPersentEndless = 30f;

    public int playerMoveTreeDepth = 2;
    public int saveMeDepth = 3;
    public int saveMeRemoveTilesAmount = 3;
    public int timeModeLimit = 30;
    public float timeModeLineBurnBonus = 3f;
    public int timestampGreen = 15;
    public int timestampYellow = 10;
    public int timestampRed = 5;
    public int rateUsAfterRecord = 3;
    public int rateUsAfterGames = 5;
    public int rateUsGap = 10;
    /// <summary>
    /// 68400 seconds is 19 hours.
    /// </summary>
    public int pushDailyTime = 68400;

    public int saveMeTimeGap = 5;

    /// <summary>
    /// Has no default, so it stays 0 unless the JSON supplies it.
    /// </summary>
    public int saveMeGamesGap;

    public int saveMePercentToRecord = 99;
    public int saveMeMinimumScore = 2;

    /// <summary>
    /// Holds 0 or 1 and is read as a flag.
    /// </summary>
    public int saveMeTimedAllowWhenNoTimeLeft = 1;
    public int saveMeTimedBonus = 15;
    public int saveMeTimedSecLeft = 15;

    public int adsFirstLaunchDelay = 300;

    public int adsCooldownDelay = 300;

    public int adsGamesPlayedDelay = 5;

    public int adsStartShowAfterGame = 2;

    public int adsRewardableSequence = 3;
    public bool adsOrbitEnable = true;

    /*
     ChartBoost only
    */
    public int chartBoostSessionStart = 3;
    /// <summary>
    /// chartBoostSessionStart is neither read nor written here, so it always keeps its default.
    /// </summary>
    public int chartBoostAdDelayAtStart = 120;
    public int chartBoostTimeInterval = 240;
    public int chartBoostAdGamesPlayedCount = 4;
    /// <summary>
    /// Stored under the JSON key "chartBoostShowAtMainMenu", which differs from this field name;
    /// both FromJson and ToJsonObject use that key.
    /// </summary>
    public int chartBoostInMainMenu = 1;

    public string shareAndroidUrl = "https://share.example/games/puzzle/";
    public string shareIOSUrl = "https://share.example/games/puzzle/";

    public override void FromJson(Hashtable json)
    {
        if (json.Contains("pressTileHintTime"))
        {
            pressTileHintTime = json.GetFloat("pressTileHintTime");
        }

        if (json.Contains("fillPersentTimed"))
        {
            fillPersentTimed = json.GetFloat("fillPersentTimed");
        }

        if (json.Contains("fillPersentEndless"))
        {
            fillPersentEndless = json.GetFloat("fillPersentEndless");
        }

        if (json.Contains("fillStartPersentTimed"))
        {
            fillStartPersentTimed = json.GetFloat("fillStartPersentTimed");
        }

        if (json.Contains("fillStartPersentEndless"))
        {
            fillStartPersentEndless = json.GetFloat("fillStartPersentEndless");
        }

        if (json.Contains("playerMoveTreeDepth"))
        {
            playerMoveTreeDepth = json.GetInt32("playerMoveTreeDepth");
        }

        if (json.Contains("saveMeDepth"))
        {
            saveMeDepth = json.GetInt32("saveMeDepth");
        }

        if (json.Contains("saveMeRemoveTilesAmount"))
        {
            saveMeRemoveTilesAmount = json.GetInt32("saveMeRemoveTilesAmount");
        }

        if (json.Contains("timeModeLimit"))
        {
            timeModeLimit = json.GetInt32("timeModeLimit");
        }

        if (json.Contains("timeModeLineBurnBonus"))
        {
            timeModeLineBurnBonus = json.GetFloat("timeModeLineBurnBonus");
        }

        if (json.Contains("timestampGreen"))
        {
            timestampGreen = json.GetInt32("timestampGreen");
        }

        if (json.Contains("timestampYellow"))
        {
            timestampYellow = json.GetInt32("timestampYellow");
        }

        if (json.Contains("timestampRed"))
        {
            timestampRed = json.GetInt32("timestampRed");
        }

        if (json.Contains("rateUsAfterRecord"))
        {
            rateUsAfterRecord = json.GetInt32("rateUsAfterRecord");
        }

        if (json.Contains("rateUsAfterGames"))
        {
            rateUsAfterGames = json.GetInt32("rateUsAfterGames");
        }

        if (json.Contains("rateUsGap"))
        {
            rateUsGap = json.GetInt32("rateUsGap");
        }

        if (json.Contains("saveMeTimeGap"))
        {
            saveMeTimeGap = json.GetInt32("saveMeTimeGap");
        }

        if (json.Contains("saveMeGamesGap"))
        {
            saveMeGamesGap = json.GetInt32("saveMeGamesGap");
        }

        if (json.Contains("saveMePercentToRecord"))
        {
            saveMePercentToRecord = json.GetInt32("saveMePercentToRecord");
        }

        if (json.Contains("saveMeMinimumScore"))
        {
            saveMeMinimumScore = json.GetInt32("saveMeMinimumScore");
        }

        if (json.Contains("saveMeTimedAllowWhenNoTimeLeft"))
        {
            saveMeTimedAllowWhenNoTimeLeft = json.GetInt32("saveMeTimedAllowWhenNoTimeLeft");
        }

        if (json.Contains("saveMeTimedBonus"))
        {
            saveMeTimedBonus = json.GetInt32("saveMeTimedBonus");
        }

        if (json.Contains("saveMeTimedSecLeft"))
        {
            saveMeTimedSecLeft = json.GetInt32("saveMeTimedSecLeft");
        }

        if (json.Contains("pushDailyTime"))
        {
            pushDailyTime = json.GetInt32("pushDailyTime");
        }

        if (json.Contains("adsFirstLaunchDelay"))
        {
            adsFirstLaunchDelay = json.GetInt32("adsFirstLaunchDelay");
        }

        if (json.Contains("adsCooldownDelay"))
        {
            adsCooldownDelay = json.GetInt32("adsCooldownDelay");
        }

        if (json.Contains("adsGamesPlayedDelay"))
        {
            adsGamesPlayedDelay = json.GetInt32("adsGamesPlayedDelay");
        }

        if (json.Contains("adsStartShowAfterGame"))
        {
            adsStartShowAfterGame = json.GetInt32("adsStartShowAfterGame");
        }

        if (json.Contains("adsRewardableSequence"))
        {
            adsRewardableSequence = json.GetInt32("adsRewardableSequence");
        }

        if (json.Contains("adsOrbitEnable"))
        {
            adsOrbitEnable = json.GetBoolean("adsOrbitEnable");
        }

        if (json.Contains("chartBoostAdDelayAtStart"))
        {
            chartBoostAdDelayAtStart = json.GetInt32("chartBoostAdDelayAtStart");
        }

        if (json.Contains("chartBoostTimeInterval"))
        {
            chartBoostTimeInterval = json.GetInt32("chartBoostTimeInterval");
        }

        if (json.Contains("chartBoostAdGamesPlayedCount"))
        {
            chartBoostAdGamesPlayedCount = json.GetInt32("chartBoostAdGamesPlayedCount");
        }

        // The key differs from the field name, so keep it matched with the key in ToJsonObject.
        if (json.Contains("chartBoostShowAtMainMenu"))
        {
            chartBoostInMainMenu = json.GetInt32("chartBoostShowAtMainMenu");
        }

        if (json.Contains("shareIOSUrl"))
        {
            shareIOSUrl = json.GetString("shareIOSUrl");
        }

        if (json.Contains("shareAndroidUrl"))
        {
            shareAndroidUrl = json.GetString("shareAndroidUrl");
        }
    }

    /// <summary>
    /// Writes every field under the same keys FromJson reads, so a save followed by a load
    /// round-trips the values.
    /// </summary>
    public override void ToJsonObject(Hashtable json)
    {
        json["pressTileHintTime"] = pressTileHintTime;
        json["fillPersentTimed"] = fillPersentTimed;
        json["fillPersentEndless"] = fillPersentEndless;
        json["fillStartPersentTimed"] = fillStartPersentTimed;
        json["fillStartPersentEndless"] = fillStartPersentEndless;

        json["playerMoveTreeDepth"] = playerMoveTreeDepth;
        json["saveMeDepth"] = saveMeDepth;
        json["saveMeRemoveTilesAmount"] = saveMeRemoveTilesAmount;

        json["timeModeLimit"] = timeModeLimit;
        json["timeModeLineBurnBonus"] = timeModeLineBurnBonus;
        json["timestampGreen"] = timestampGreen;
        json["timestampYellow"] = timestampYellow;
        json["timestampRed"] = timestampRed;
        
        json["rateUsAfterRecord"] = rateUsAfterRecord;
        json["rateUsAfterGames"] = rateUsAfterGames;
        json["rateUsGap"] = rateUsGap;
        json["saveMeTimeGap"] = saveMeTimeGap;
        json["saveMeGamesGap"] = saveMeGamesGap;
        json["saveMePercentToRecord"] = saveMePercentToRecord;
        json["saveMeMinimumScore"] = saveMeMinimumScore;

        json["saveMeTimedAllowWhenNoTimeLeft"] = saveMeTimedAllowWhenNoTimeLeft;
        json["saveMeTimedBonus"] = saveMeTimedBonus;
        json["saveMeTimedSecLeft"] = saveMeTimedSecLeft;

        json["pushDailyTime"] = pushDailyTime;

        json["adsFirstLaunchDelay"] = adsFirstLaunchDelay;
        json["adsCooldownDelay"] = adsCooldownDelay;
        json["adsGamesPlayedDelay"] = adsGamesPlayedDelay;
        json["adsStartShowAfterGame"] = adsStartShowAfterGame;
        json["adsRewardableSequence"] = adsRewardableSequence;
        json["adsOrbitEnable"] = adsOrbitEnable;

        json["chartBoostAdDelayAtStart"] = chartBoostAdDelayAtStart;
        json["chartBoostTimeInterval"] = chartBoostTimeInterval;
        json["chartBoostAdGamesPlayedCount"] = chartBoostAdGamesPlayedCount;
        json["chartBoostShowAtMainMenu"] = chartBoostInMainMenu;

        json["shareIOSUrl"] = shareIOSUrl;
        json["shareAndroidUrl"] = shareAndroidUrl;
    }
}
