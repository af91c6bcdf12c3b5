using UnityEngine;

/// <summary>
/// Base store with empty virtual methods, so a subclass overrides only what its store supports and
/// calls on the base do nothing.
/// </summary>
public class ShopBase : MonoBehaviour
{
    public const string METHOD_PURCHASE = "shop/purchase";

    public delegate void Callback(string sku);
    public bool fireBussinesEvent = false;

    public Callback purchaseCompleteEvent;
    public Callback purchaseFailEvent;
    public Callback purchaseCancelEvent;
	public Callback purchaseRestoreEvent;

    /// <summary>
    /// The base returns ".test"; subclasses override it.
    /// </summary>
    public virtual string SkuSuffix
    {
        get { return ".test"; }
    }
    public virtual void Purchase(Product item)
    {
    }

    public virtual void VerifyProducts(Product[] items)
    {
    }

	/// <summary>
	/// Restores the compleated purchases.
	/// </summary>
	public virtual void RestoreCompleatedPurchase()
	{}

	/// <summary>
	/// Enable/Disable Auto Consume Transaction For Android Mantis
	/// </summary>
	/// <param name="activate">If set to <c>true</c> activate.</param>
	public virtual void AutoConsumeTransAct(bool activate)
	{}

	/// <summary>
	/// Have to call after you got all items from user. It will signal the marketplace that user have transaction 
	/// </summary>
	public virtual void ComleteAllTransAction()
	{}
}
