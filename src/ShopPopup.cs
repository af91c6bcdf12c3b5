/*
 * Shows the price of the no_ads product and starts its purchase or a restore through ShopManager.
 * While enabled it listens for OnProductsVerified to refresh the price and CloseShopPopup to call
 * SM_ClosePopup. OnDisable removes both listeners.
 */
using UnityEngine;

/// <summary>
/// Offers the "no_ads" product at the store's price, and restoring earlier purchases.
/// </summary>
public class ShopPopup : Popup
{
    private const string SKU_NO_ADS = "no_ads";

    public UILabel priceLabel;
    public Animator animatorPopup;

    private void OnEnable()
    {
        Messenger.AddListener("OnProductsVerified", UpdatePrice);
        Messenger.AddListener("CloseShopPopup", SM_ClosePopup);

        // Also read at once, because Messenger keeps no past broadcasts, so a verification sent
        // before this popup was enabled would never reach it.
        UpdatePrice();

        if (allowAnimation && animatorPopup != null)
        {
            animatorPopup.Play("Enter");
        }
    }

    private void OnDisable()
    {
        // These new delegates still remove the ones added in OnEnable, since delegate removal
        // matches on target and method.
        Messenger.RemoveListener("OnProductsVerified", UpdatePrice);
        Messenger.RemoveListener("CloseShopPopup", SM_ClosePopup);
    }

    private void UpdatePrice()
    {
        priceLabel.text = ShopManager.Instance.GetPriceBySku(SKU_NO_ADS);
    }

    public void OnPurchaseNoAds()
    {
        if (!DeviceUtils.IsNetworkReachable)
        {
            PopupStack.Instance.OpenErrorPopup(Localization.Get("const_error_noAccess"));
        }
        else
        {
            ShopManager.Instance.Purchase(SKU_NO_ADS);
        }
    }

    public void OnRestorePurchases()
    {
        ShopManager.Instance.RestorePurchase();
    }
}
