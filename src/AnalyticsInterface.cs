using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One analytics service; AnaliticsManager hands every event to each of these on its object.
/// </summary>
public abstract class AnalyticsInterface : MonoBehaviour
{
    public abstract void LogEvent(string eventName, Dictionary<string, string> parameters);

    public abstract void GA_BusinessEvent(string sku, string currency, int amount, string cartType = "Shop");
}
