using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends each event to every analytics service (AnalyticsInterface) on the same object.
/// </summary>
public class AnaliticsManager : MonoBehaviour
{
    private static AnaliticsManager _instance;

    public static AnaliticsManager Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        _instance = this;
    }

    public void LogEvent(string eventName, Dictionary<string, string> parameters)
    {
        foreach (AnalyticsInterface analytics in GetComponents<AnalyticsInterface>())
        {
            analytics.LogEvent(eventName, parameters);
        }
    }

    /// <summary>
    /// A purchase of sku; amount is in cents.
    /// </summary>
    public void LogGA_BusinessEvent(string sku, string currency, int amount)
    {
        foreach (AnalyticsInterface analytics in GetComponents<AnalyticsInterface>())
        {
            analytics.GA_BusinessEvent(sku, currency, amount);
        }
    }
}
