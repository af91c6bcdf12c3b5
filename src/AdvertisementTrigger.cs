using UnityEngine;

/// <summary>
/// Asks the ad controller for an ad; it decides whether one is due.
/// </summary>
public class AdvertisementTrigger : MonoBehaviour
{
    public void ShowAd()
    {
        UnityAdsController.Instance.Show();
    }
}
