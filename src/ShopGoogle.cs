/*
 * Connects the shop to Google Play billing through the static events of GoogleIABManager and
 * reports results through the events inherited from ShopBase. OnEnable subscribes the handlers,
 * creates the manager object and starts billing; the billing-supported callback and VerifyProducts
 * can come in either order, and whichever comes second queries the inventory for the collected
 * SKUs. Inventory results update local prices and, on every query after the first, replay owned
 * purchases through purchaseSucceededEvent. Each purchase is sent to the server for validation,
 * consumable ones are consumed, and completion is reported by SKU. Restore reuses the same
 * inventory query.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ShopGoogle : ShopBase
{
	//check GPbillingSupported if it is supported defult value is false;
	static bool GPbillingSupported = false;
	
	public ShopGoogle():base()
	{
	}

	/// <summary>
	/// Stays false until the first inventory result arrives, so the first query only loads prices
	/// and later queries (restore) replay owned purchases.
	/// </summary>
	private bool startVarification = false;
	/// <summary>
	/// SKUs gathered by VerifyProducts; null until it runs, which billingSupportedEvent checks
	/// before querying.
	/// </summary>
	private string[] skus;

	/// <summary>
	/// Handlers are subscribed before init so a billing result raised by init is not missed.
	/// </summary>
	void OnEnable(){ 
		
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;

		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		
		var _ = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
		
		var publickKey = @"YOUR_GOOGLE_PLAY_LICENSE_KEY";
		
		 
		
		// Starts the billing service with the key above; billingSupportedEvent or
		// billingNotSupportedEvent follows.
		GoogleIAB.init(publickKey);
		
	}
	
	void OnDisable(){
		
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;

		GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		// Removes every handler added in OnEnable and then releases the billing service.
		GoogleIAB.unbindService();
		
	}
	
	
	void billingSupportedEvent(){
		GPbillingSupported = true;
		// Covers VerifyProducts having run before billing was known to be supported: the SKUs are
		// stored but were not queried yet.
		if (!isVarified && skus != null && skus.Length > 0)
			GoogleIAB.queryInventory( skus );
	}
	
	void billingNotSupportedEvent( string error ) {
		GPbillingSupported = false;
	}
	
	
	void purchaseCompleteAwaitingVerificationEvent( string signedData, string signature ) {
	}
	
	
	void purchaseSignatureVerificationFailedEvent( Hashtable payload ) {

	}
	
	
	/// <summary>
	/// Each purchase goes to the validation endpoint with its original JSON and signature;
	/// consumables then go to OnPurchase, which consumes them, and other products go to
	/// OnPurchaseNonConsume, which does not.
	/// </summary>
	void purchaseSucceededEvent( GooglePurchase purchase ) {
		
		var request = NetworkController.Instance.CreateRequest();
		request.UseToken();
		request.AddField("signedData", purchase.originalJson);
		request.AddField("signature", purchase.signature);
		
		Product product = ShopManager.Instance.FindByExternalSKU(purchase.productId);
		
		// An unknown product id (null product) takes the non-consumable path.
		if (product != null && ShopManager.Instance.isConsumable(product))
		{
			// The second callback completes the purchase locally, consuming it by the store
			// product id.
			NetworkController.Instance.GenericSend<ShopPurchaseResponse>(request, NetworkController.BASE_URL + METHOD_GOOGLEVERIFY, OnPurchase, () => OnPurchaseWithoutServer(purchase, product));
		}
		else
		{
			NetworkController.Instance.GenericSend<ShopPurchaseResponse>(request, NetworkController.BASE_URL + METHOD_GOOGLEVERIFY, OnPurchaseNonConsume, () => OnPurchaseNonConsumeWithoutServer(product));
		}
	}
	
	
	// consumable item was consumed!
	void consumePurchaseSucceededEvent( GooglePurchase purchase ) {
	}
	
	
	// Failed to consume a purchased item!
	void consumePurchaseFailedEvent( string error ) {
	}
	
	
	void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> catalogue ) {
		
		// On the first result owned purchases are not replayed, so startup does not revalidate
		// them; restore runs later and does replay them.
		if (startVarification)
		{
			purchases.ForEach(obj =>
			                  {
				purchaseSucceededEvent(obj);
			});
		}

		startVarification = true;
		
		
		if (catalogue != null && catalogue.Count > 0 )
		{
			for (int i = 0; i < catalogue.Count; i++){
				if (catalogue[i] != null){
					
				
					var product = ShopManager.Instance.FindByExternalSKU(catalogue[i].productId);
					if (product != null)
					{
						product.price_currency = catalogue[i].priceCurrencyCode;
						// Micros are millionths of the price: 1990000 micros becomes 1.99. The
						// double division keeps the fraction before the float cast.
						product.externalPrice.quantity = (float)((double)catalogue[i].priceAmountMicros / 1000000);
					}
				}
			}
		}
		// Sent after every successful query, even when the catalogue is empty.
		Messenger.Broadcast("OnProductsVerified");
	}
	
	void queryInventoryFailedEvent( string error ) {
		
	}
	
	
	void purchaseFailedEvent( string error, int error_code ) {
		
		// Cleared so that a failed purchase leaves no pending business event.
		fireBussinesEvent = false;
		
		// The code goes on as a string; ShopManager compares it with "7" and "-1005".
		purchaseFailEvent(error_code.ToString());
	}
	
	
	void transactionsRestoredEvent(  ) {
		
	}
	
	
	void transactionRestoreFailedEvent(  string error ) {
	}
	
	public override void Purchase(Product item){
		base.Purchase(item);
		// Set after base.Purchase; ShopManager clears it again when the purchase completes outside
		// a restore.
		fireBussinesEvent = true;
		GoogleIAB.purchaseProduct(item.externalPrice.sku);
		
	}
	
	/// <summary>
	/// Each product can add several SKUs; all are queried together in one call.
	/// </summary>
	public override void VerifyProducts(Product[] items){
		
		base.VerifyProducts(items); 
		
		List<string> s = new List<string>();
		
		foreach(Product product in items)
		{
			s.AddRange(product.GetItemsSKU());
		}
		
		skus = s.ToArray();
		
		// When billing support is not known yet, the SKUs wait for billingSupportedEvent.
		if (GPbillingSupported)
		{
			isVarified = true;
			GoogleIAB.queryInventory( skus );
		}
		
	}
	
	public void OnPurchase(ShopPurchaseResponse response){
		
		// Only code 200 consumes; the SKU consumed is the external one from the response, while
		// completion is reported with the internal SKU.
		if (response.code == 200) {
			GoogleIAB.consumeProduct(response.externalSku);
			purchaseCompleteEvent(response.sku);
		}
		else
		{
			// A rejected purchase also ends any restore in progress, so the restore timeout does
			// not show a second message.
			PopupStack.Instance.HideBlocker();
			PopupStack.Instance.OpenErrorPopup(Localization.Get("const_transaction_not_valid"));
			ShopManager.Instance.StopRestore();
			
		}
		
	}

	public void OnPurchaseWithoutServer(GooglePurchase purchase, Product p)
	{
		GoogleIAB.consumeProduct(purchase.productId);
		purchaseCompleteEvent(p.sku);
	}
	
	public void OnPurchaseNonConsume(ShopPurchaseResponse response){
		
		if (response.code == 200) {
			purchaseCompleteEvent(response.sku);
			
		}
		else
		{
			PopupStack.Instance.HideBlocker();
			PopupStack.Instance.OpenErrorPopup(Localization.Get("const_transaction_not_valid"));
			ShopManager.Instance.StopRestore();
			
		}
		
	}

	public void OnPurchaseNonConsumeWithoutServer(Product p)
	{

		purchaseCompleteEvent(p.sku);
	
	}
	
	/// <summary>
	/// Relies on startVarification already being true, so the query replays owned purchases through
	/// validation; business events are off for these replays.
	/// </summary>
	public override void RestoreCompleatedPurchase(){
		if (GPbillingSupported)
		{
			fireBussinesEvent = false;
			GoogleIAB.queryInventory( skus );
		}
	}
	
	public const string METHOD_GOOGLEVERIFY = "shop/google/validate";
	bool isVarified = false;
}
