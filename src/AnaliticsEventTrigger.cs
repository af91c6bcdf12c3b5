using UnityEngine;

/// <summary>
/// Sends the event named eventName with the current game parameters.
/// </summary>
public class AnaliticsEventTrigger : MonoBehaviour
{
    public string eventName;

    public void TriggerEvent()
    {
        if (string.IsNullOrEmpty(eventName))
        {
            return;
        }

        AnaliticsManager.Instance.LogEvent(eventName, GameAnaliticsParametrProcessor.GetParameters());
    }
}
