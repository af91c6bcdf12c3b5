/*
 * Sends game events to GameAnalytics and keeps one persistent instance: Awake keeps the first copy
 * across scene loads and destroys later ones, and Instance falls back to finding an existing one.
 * LogEvent turns a map of string parameters into numeric design events. GA_BusinessEvent forwards
 * purchases after mapping currency symbols to codes, and the two Submit methods forward
 * progression and error events.
 */
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;

public class GameAnalyticsManager : AnalyticsInterface
{
    private static GameAnalyticsManager _instance;
    private float floatValue;
    private bool parsed = false;
    private bool boolValue;

    private Dictionary<string, string> currencySign = new Dictionary<string, string>();

    private string label = string.Empty;
    private string levelNumber = string.Empty;
    public static GameAnalyticsManager Instance
    {
        get
        {
            if (_instance == null)
            {

                _instance = (GameAnalyticsManager)FindObjectOfType(typeof(GameAnalyticsManager));
            }

            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null)
        {
            DontDestroyOnLoad(this.gameObject);
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    public override void LogEvent(string eventName, Dictionary<string, string> parameters)
    {
        if (parameters != null)
        {
            // The parse state lives in fields, so it is reset on every call; the last floatValue
            // is what the log at the end prints.
            floatValue = 0f;
            parsed = false;
            label = string.Empty;
            levelNumber = string.Empty;
            boolValue = false;

            // The first pass only classifies values; each value that is neither a float nor a bool
            // overwrites label.
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                parsed = float.TryParse(pair.Value, out floatValue);
                if (!parsed)
                {
                    parsed = bool.TryParse(pair.Value, out boolValue);

                    if (!parsed)
                    {
                        label = pair.Value;
                    }
                }
            }

            foreach (KeyValuePair<string, string> pair in parameters)
            {
                // The second pass sends one event per remaining value and skips the label's own
                // pair. Example: {score:"12", mode:"easy", won:"true"} gives label "easy" and
                // sends eventName:easy:score = 12 and eventName:easy:won = 1.
                if (label != pair.Value || string.IsNullOrEmpty(label))
                {
                    string keyvalue = pair.Value;
                    if (bool.TryParse(pair.Value, out boolValue))
                    {
                        // Booleans become 1 or 0 so they pass the float parse below.
                        keyvalue = boolValue ? "1" : "0";
                    }

                    // Only the last text value is the label; an earlier one is no number and is
                    // not sent.
                    if (float.TryParse(keyvalue, out floatValue))
                    {
                        GameAnalytics.NewDesignEvent(eventName + ":" + (!string.IsNullOrEmpty(levelNumber) ? levelNumber + ":" : string.Empty) + (!string.IsNullOrEmpty(label) ? label + ":" : string.Empty) + pair.Key, floatValue);
                    }
                }
            }
        }
        else
        {
            GameAnalytics.NewDesignEvent(eventName);
        }

        DebugHelper.Log("Parse : " + floatValue);
    }

    /// <summary>
    /// Nothing is sent when the sku or currency is null or empty, or when the amount is 0.
    /// </summary>
    public override void GA_BusinessEvent(string sku, string currency, int amount, string cartType = "Shop")
    {
        if (!string.IsNullOrEmpty(sku))
        {
            if (!string.IsNullOrEmpty(currency))
            {
                if (amount != 0)
                {
                    // The sku is passed as both the item type and the item id.
                    GameAnalytics.NewBusinessEvent(CheckCurrency(currency), amount, sku, sku, cartType);
                }
            }
        }
    }

    private string CheckCurrency(string currency)
    {
        // The symbol table is filled lazily on the first business event.
        if (currencySign.Count == 0)
        {
            InicialiceCurrency();
        }

        if (currencySign.ContainsKey(currency))
        {
            return currencySign[currency];
        }
        // Values not in the table, such as an ISO code like CAD, pass through unchanged, while "€"
        // becomes "EUR".
        return currency;
    }

    private void InicialiceCurrency()
    {
        currencySign.Add("$", "USD");
        currencySign.Add("¥", "JPY");
        currencySign.Add("€", "EUR");
        currencySign.Add("£", "GBP");
    }


    public void SubmitProgressEvent(int levelId, GA_Progression.GAProgressionStatus status, int point)
    {
        // D3 pads the level to at least three digits: 7 becomes "007", 42 becomes "042", and 1234
        // stays "1234".
        GameAnalytics.NewProgressionEvent(status, levelId.ToString("D3"), point);
    }

    public void SubmitErrorEvent(GA_Error.GAErrorSeverity severety, string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        GameAnalytics.NewErrorEvent(severety, message);
    }
}
