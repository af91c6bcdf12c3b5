/*
 * Forwards the bottom panel's button presses: the leaderboard button to LeaderBoardsManager, the
 * no-ads button to the shop popup, and rate-us to an optional analytics event and then the store.
 * The ads-removed handler is subscribed in OnEnable and removed in OnDisable, so it only receives
 * events while the panel is enabled.
 */
using UnityEngine;

public class BottomPanelController : UpdateOnEnableBeahaviour {

    public UIGrid grid;

    public AnaliticsEventTrigger analiticsEventTrigger;

    public bool withEffect = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        GameController.Instance.onAdsRemovedChanged += OnAdsRemovedChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameController.Instance.onAdsRemovedChanged -= OnAdsRemovedChanged;
    }

    void OnAdsRemovedChanged()
    {
    }

    public override void ProcessUpdate()
    {

    }

    public void OnLeaderboard()
    {
        LeaderBoardsManager.Instance.OnShowLeaderBoard();
    }

    public void OnNoAds()
    {
        // withEffect is passed straight through to the shop popup.
        PopupStack.Instance.OpenShopPopup(withEffect);
    }

    public void OnRateUs()
    {
        if (analiticsEventTrigger != null)
            analiticsEventTrigger.TriggerEvent();
        
        RateUsAlertManager.Instance.GoToStore();
    }
}
