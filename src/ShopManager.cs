/*
 * Persistent singleton that owns the shop components, the product catalogue and the restore flow.
 * The catalogue comes from PlayerPrefs or a bundled config, is then refreshed from the server and
 * passed to the store for verification, which fills in local prices. Purchases go to the Google
 * shop when a product has an external price and to the internal shop otherwise, and completions
 * come back through shop events into OnPurchaseCompleted. Restore is a state machine: a flag marks
 * a restore in progress, a timeout coroutine bounds it, and CheckRestorePurchase shows exactly one
 * result message per restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopManager : MonoBehaviour
{
	public const string METHOD_SHOP = "shop";
	private const string _firstPurchaseKey = "FirstIAPConfirmed";
	public AnaliticsEventTrigger analiticsEventTriggerPrePurchase;
	public AnaliticsEventTrigger analiticsEventTriggerAfterPurchase;
	private ShopBase shop;
	private ShopInternal shopInternal;
	public ProductsCache currentInventory;
	/// <summary>
	/// Handle to the running restore timeout, kept so a new restore or StopRestore can stop it.
	/// </summary>
	IEnumerator whilePurchaseRestore;
	private static ShopManager _instance;
	public List<EventDelegate> productsLoadedEvent = new List<EventDelegate>();
	public bool verifyPurchaseByServer = true;
	public List<EventDelegate> onSuccesPurchase = new List<EventDelegate>();
	public List<EventDelegate> onFailPurchase = new List<EventDelegate>();
	public AudioSource purchasedEffect;
	public TextAsset config;
	public delegate void ProductPurchasedAction(Product product);
	public static event ProductPurchasedAction OnProductPurchased;
	private enum RestoreSate
	{
		Fail,
		Succeded,
		Cancel,
		NoItem,
		TimeOut
	}
	/// <summary>
	/// True from RestorePurchase until a result is shown; CheckRestorePurchase does nothing while
	/// it is false.
	/// </summary>
	private bool markRestorePurchase = false;
	private bool restorePurchaseFinish = false;
	/// <summary>
	/// True only while the timeout coroutine is waiting; purchases completed in that window count
	/// as restore results.
	/// </summary>
	private bool whileRestore;
	private bool verifyCompleted;

	/// <summary>
	/// Creates a host object when none exists; AddComponent runs Awake right away, which also
	/// claims _instance and adds the shops.
	/// </summary>
	public static ShopManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject();
				_instance = go.AddComponent<ShopManager>();
			}
			
			return _instance;
		}
	}

	public bool RestorePurchaseFinish
	{
		get
		{
			return restorePurchaseFinish;
		}
	}

	/// <summary>
	/// Reports at most one restore result: finish true gives NoItem, false gives Succeded, and
	/// either clears whileRestore so later calls do nothing.
	/// </summary>
	public  void  CheckSomeRestore(bool finish = false)
	{
		if (finish && whileRestore)
		{
			whileRestore = false;
			CheckRestorePurchase(RestoreSate.NoItem);
			
		} else if (whileRestore){
			whileRestore = false;
			CheckRestorePurchase(RestoreSate.Succeded);
			
		}
	}

	/// <summary>
	/// Without network no restore starts and no blocker is shown.
	/// </summary>
	public void RestorePurchase(){
		
		if (!DeviceUtils.IsNetworkReachable)
		{
			ShowSystemMessage(Localization.Get("const_error_noAccess"));
			return;
		}
		

		if (whilePurchaseRestore != null)
			StopCoroutine(whilePurchaseRestore);

		markRestorePurchase = true;
		PopupStack.Instance.ShowBlocker();
		shop.RestoreCompleatedPurchase();
		// The restore is bounded by 19 seconds, after which the timeout message is shown unless a
		// result arrived first.
		whilePurchaseRestore = WhilePurchaseRestore(19f);
		StartCoroutine(whilePurchaseRestore);

	}

	void OnrestorePurchaseFinish(string state) {

		restorePurchaseFinish = true;

	}

	public void StopRestore()
	{
		if (whilePurchaseRestore != null)
			StopCoroutine(whilePurchaseRestore);

		markRestorePurchase = false;
	}

	/// <summary>
	/// The flag is cleared first, so a timeout, a completion and a failure arriving together show
	/// only one message.
	/// </summary>
	private void CheckRestorePurchase(RestoreSate restoreState = RestoreSate.NoItem){

		if (!markRestorePurchase)return;

		markRestorePurchase = false;

		if (whilePurchaseRestore != null)
			StopCoroutine(whilePurchaseRestore);

		PopupStack.Instance.HideBlocker();
		if (restoreState == RestoreSate.Succeded)
		{
			ShowSystemMessage(Localization.Get("const_all_purchase_restore_succeded"));
			
		} else if (restoreState == RestoreSate.NoItem){
			ShowSystemMessage(Localization.Get("const_all_purchase_no_item"));
			
		} else if (restoreState == RestoreSate.Fail){
			ShowSystemMessage(Localization.Get("const_all_purchase_fail"));
			
		}  else if (restoreState == RestoreSate.Cancel){
			ShowSystemMessage(Localization.Get("const_all_purchase_cancel"));
			
		} else if (restoreState == RestoreSate.TimeOut){
			
			if (restorePurchaseFinish){
				ShowSystemMessage(Localization.Get("const_all_purchase_no_item"));
				
			}else{
				ShowSystemMessage(Localization.Get("const_all_purchase_no_item"));
			}
			
		} 

		// Reset after every shown result, so the sound effect plays again for later purchases.
		restorePurchaseFinish = false;
	}

	/// <summary>
	/// The default of 13 seconds is only used when no time is passed; RestorePurchase passes 19.
	/// </summary>
	IEnumerator WhilePurchaseRestore(float time = 13f){

		whileRestore = true;
		yield return new WaitForSeconds(time);
		CheckRestorePurchase(RestoreSate.TimeOut);
		whileRestore = false;
	}

	/// <summary>
	/// Depends on shop and shopInternal set in Awake, which Unity runs before OnEnable.
	/// </summary>
	private void OnEnable(){
		shop.purchaseCompleteEvent += OnPurchaseCompleted;
		shop.purchaseFailEvent += OnPurchaseFail;
		shop.purchaseCancelEvent += OnPurchaseCancel;
		shop.purchaseRestoreEvent += OnrestorePurchaseFinish;

		shopInternal.purchaseCompleteEvent += OnPurchaseCompleted;
	    OnProductPurchased += SoundEffectPurchased;
        PopupStack.Instance.HideBlocker();
	}
	public void OnDisable(){
		if (shop != null)
		{
			shop.purchaseCompleteEvent -= OnPurchaseCompleted;
			shop.purchaseFailEvent -= OnPurchaseFail;
			shop.purchaseCancelEvent -= OnPurchaseCancel;
			shop.purchaseRestoreEvent -= OnrestorePurchaseFinish;
		}

		if (shopInternal != null)
		{
			shopInternal.purchaseCompleteEvent -= OnPurchaseCompleted;
		}
	    if (OnProductPurchased != null)
	    {
	        OnProductPurchased -= SoundEffectPurchased;
	    }
    }

	void Awake()
	{

		// A second instance destroys itself, so only the first keeps the shops and the catalogue
		// across scene loads.
		if (_instance == null)
		{
			_instance = this;
			name = GetType().ToString();
			DontDestroyOnLoad(gameObject);
			
		}
		else
		{
			Destroy (gameObject);
			return;
		}

		shop = gameObject.AddComponent<ShopGoogle>();
		shopInternal = gameObject.AddComponent<ShopInternal>();
		
		// Cache first so products are there at once; the server fetch then replaces them.
		LoadCache();
		FetchProducts();

	}
	/// <summary>
	/// Saves the server time as lastUpdate, which the next fetch sends back so the server can
	/// answer not-modified.
	/// </summary>
	private void Load(ShopResponse response) {
		if (currentInventory == null){
			currentInventory = new ProductsCache();
			
		}
		currentInventory.lastUpdate = response.time;
		currentInventory.products = response.products;
		PlayerPrefs. SetString("inventory_cached", MiniJSON.jsonEncode(currentInventory));
		PlayerPrefs.Save();
		OnProductsLoaded(true);
		
	}
	private void LoadCache(){
		
		// With no config assigned, even the PlayerPrefs cache is skipped and currentInventory
		// stays null.
		if (config == null) return;

		string json = PlayerPrefs.GetString("inventory_cached");
		
		// The saved catalogue takes precedence over the bundled config text.
		if (!string.IsNullOrEmpty(json)) {
			currentInventory = MiniJsonExtensions.toObject<ProductsCache>(json);
		}
		else if (config != null)
		{
			currentInventory = MiniJsonExtensions.toObject<ProductsCache>(config.text);
		}
		
	}
	/// <summary>
	/// Every catalogue load starts a store verification, which fills in prices, and then notifies
	/// listeners.
	/// </summary>
	void OnProductsLoaded(bool effect){
		if (shop != null) {

			DebugHelper.Log("OnVerifyProducts:"+currentInventory.products.Length);
			shop.VerifyProducts(currentInventory.products);
		}

		if (EventDelegate.IsValid(productsLoadedEvent))
		{
			EventDelegate.Execute (productsLoadedEvent);
			
		}
	}
	
	public void FetchProducts(){

		// Offline, a coroutine checks once a second and fetches as soon as the network returns.
		if (!DeviceUtils.IsNetworkReachable){
			StartCoroutine(RefreshCurrencyAndPrice());
			
		}else{
			FetchProductsCont();
		}
	}

	private void FetchProductsCont(){
		StopCoroutine(RefreshCurrencyAndPrice());
		var request = NetworkController.Instance.CreateRequest();
		if (currentInventory != null)
			request.AddField("z", currentInventory.lastUpdate);
		NetworkController.Instance.GenericSend<ShopResponse> (request, NetworkController.BASE_URL+METHOD_SHOP, OnGetProducts);
		
	}
	
	private void OnGetProducts(ShopResponse response)
	{
		if (response == null) return;
		
		string error_msg = string.Empty;

		DebugHelper.Log("ShopResponse response :"+response.code);
		
		switch (response.code)
		{
			// Only CODE_OK replaces the catalogue; not-modified keeps the current one, and errors
			// are only logged.
			case Response.CODE_OK:
				LoadShop(response, ref error_msg);
				break;
			case Response.CODE_NOTMODIFIED:
				break;
			case Response.CODE_AUTHREQUIRED:
			case Response.CODE_ERROR:
			default:
				Debug.LogError(response.message);
				break;
		}
		
		if (! string.IsNullOrEmpty(error_msg)){
			Messenger.Broadcast<string, int>("ShowMessage", error_msg, response.error_code);
		}
	}
	
	private void LoadShop(ShopResponse response, ref string msg)
	{
		Load(response);
	}
	
	public void Purchase(string sku){
		if (currentInventory == null) return;
		// Matches by containment, so "coins" picks the first product whose SKU contains it, such
		// as "coins_100"; Find uses exact equality.
		Product itemById = Array.Find(currentInventory.products, p => p.sku.Contains(sku));

		if (itemById != null){
			DebugHelper.LogWarning("Purchase(p): "+sku);
			Purchase(itemById);
		}
		else
		{
			DebugHelper.LogWarning("Product is null in method Purchas(string sku), sku: " + sku);
		}

	}

	public void Purchase(Product item){
		if (item == null){
			DebugHelper.LogWarning("Undefined product");
			return;
		}
		
		
		if (item.externalPrice != null) {
			
			
			if (shop != null){

				// price_currency is filled only when the store inventory answered, so an empty one
				// means the store does not know the product yet and the purchase is refused.
				if (!string.IsNullOrEmpty(item.price_currency))
				{

					if (! DeviceUtils.IsNetworkReachable){
						DebugHelper.LogWarning("item.price_currency in product is ok but intrnet is lost");
						ShowSystemMessage(Localization.Get("const_error_noAccess"));
						PopupStack.Instance.ShowMessage(Localization.Get("const_error_noAccess"));
						
						return;
					}
					DebugHelper.LogWarning("item.price_currency in product is ok purchasing");
					// The blocker stays up until a completion, failure or cancel handler hides it.
					PopupStack.Instance.ShowBlocker();
					
					if (analiticsEventTriggerPrePurchase)
					{
						analiticsEventTriggerPrePurchase.TriggerEvent();
					}
					
					shop.Purchase(item);
					
				}
				else
				{
					DebugHelper.LogWarning("item.price_currency in product is null or empty");
					ShowSystemMessage(Localization.Get("const_error_noAccess"));

				}
				
				
			}
			else{
				DebugHelper.LogWarning("There is no shop defined for this pratform");
			}
			
			
		}else{
			if (shopInternal !=null){
				shopInternal.Purchase(item, false);
			}else{
				DebugHelper.LogWarning("There is no internal shop");
			}
		}
		DebugHelper.LogWarning("Exit from method purchsae(Product p)");
	}
	
	public Product Find(string sku){
		if (string.IsNullOrEmpty(sku)) return null;
		
		if (currentInventory == null || currentInventory.products == null){
			return null;
		}
		
		return Array.Find(currentInventory.products, p => p.sku == sku);
	}
	
	public Product FindByExternalSKU(string sku){
		if (string.IsNullOrEmpty(sku)) return null;
		
		// Matches on the store SKU; assumes currentInventory has been loaded.
		return Array.Find(currentInventory.products, p => p.externalPrice != null && p.externalPrice != null && p.externalPrice.sku != null && p.externalPrice.sku == sku);
	}
	
	public Product[] GetCurrentProducts(){
		return currentInventory.products;
	}
	
	public List<Product> GetProductsByCategory(string category){
		
		
		return new List<Product>(currentInventory.products).FindAll(p => p.categories.Contains(category));
		
		
	}
	
	/// <summary>
	/// The SKU may be internal (from validation) or external, so both lookups are tried in that
	/// order.
	/// </summary>
	private void OnPurchaseCompleted(string sku) {

		if(string.IsNullOrEmpty(sku))
		{
			Debug.LogError("OnPurchaseCompleted sku was null or empty !!!");
		}

		try
		{
			var p = Find(sku);
			
			if (p == null){
				p = FindByExternalSKU(sku);
			}

			// Outside a restore the pending business event is cleared; during a restore it is left
			// as it is.
			if (!whileRestore && shop.fireBussinesEvent) {
				try
				{
					shop.fireBussinesEvent = false;
				}
				catch (Exception e)
				{
					DebugHelper.LogException(e);
				}
			}
			
			PopupStack.Instance.HideBlocker();

			if (p == null){
				PopupStack.Instance.ShowMessage("Product not found");
				DebugHelper.LogError("OnPurchase Product Not found: " + sku);
				
			}

			// no_ads is the only product treated as non-consumable; buying it removes ads and logs
			// a business event.
			if (p != null && !ShopManager.Instance.isConsumable(p) && p.sku.Contains("no_ads") ) {

				DebugHelper.Log("OnPurchaseCompleted - no_ads");
				// do not send interstital if no_add
				var localNoAds =  GameController.Instance.AdsRemoved;
				GameController.Instance.AdsRemoved = true;

				if (analiticsEventTriggerAfterPurchase)
				{
					analiticsEventTriggerAfterPurchase.TriggerEvent();
				}

				// Price in hundredths: quantity 1.99 gives 199, and Convert.ToInt32 rounds rather
				// than truncates.
				AnaliticsManager.Instance.LogGA_BusinessEvent(p.sku, p.price_currency, Convert.ToInt32(p.externalPrice.quantity * 100));

				// If ads were already removed, a restore reports NoItem; otherwise it reports
				// Succeded.
				CheckSomeRestore(localNoAds);
				
			}
			
		    // Listeners receive p even when no product was found, in which case it is null.
		    if (OnProductPurchased != null)
		    {
		        OnProductPurchased(p);
		    }
			// During a restore this reports NoItem unless the no_ads branch above already reported
			// a result; outside a restore it does nothing.
			CheckSomeRestore(true);
		}
		catch (Exception e)
		{
			DebugHelper.LogException(e);
		}
	}
	
	/// <summary>
	/// Gives "1.99 USD" style text when the store price is known; otherwise it starts a refetch and
	/// returns the localized placeholder.
	/// </summary>
	public string GetPriceBySku(string sku) {
		
		Product p = Find (sku);
		if (p != null) {
			if (p.price_currency != null)
				return p.externalPrice.quantity + " " + p.price_currency;
			
			DebugHelper.Log("p.price_currency == null)");
			FetchProductsCont(); 
			
			
		}
		DebugHelper.Log("p.price_currency == null-2)");
		return Localization.Get ("lbl_price_n_a");
		
	}

	/// <summary>
	/// Only SKUs containing "no_ads" are non-consumable; everything else is consumed after
	/// purchase.
	/// </summary>
	public bool isConsumable (Product p)
	{
		if (p.sku.Contains("no_ads")) {
			return false;
		}

		return true;
	}
	
	
	/// <summary>
	/// Verification counts as done once any product has a currency code; until then each call asks
	/// the store again.
	/// </summary>
	public void OnVerifyProducts() {
		
		if (!verifyCompleted){
			Product productWithCurrencyCode = Array.Find(currentInventory.products, p=> !string.IsNullOrEmpty(p.price_currency));
				
				if (productWithCurrencyCode != null){
					verifyCompleted = true;
				}else{
					DebugHelper.Log("OnVerifyProducts:"+currentInventory.products.Length);
					shop.VerifyProducts(currentInventory.products);
				}
			}
	}
	
	public void VerifyProductsStart() {
		
		DebugHelper.Log("VerifyProductsStart:"+currentInventory.products.Length);
		shop.VerifyProducts(currentInventory.products);
		
	}
	
	public void RefreshProductPrice(){

		// Only the first product is checked as a sign that prices have not been loaded.
		if (currentInventory.products.Length > 0 && currentInventory.products[0] != null && currentInventory.products[0].price_currency == null ) {
			FetchProducts();
		}
	}
	
	IEnumerator RefreshCurrencyAndPrice() {
		
		while (true)
		{
			yield return new WaitForSeconds(1);
			
			DebugHelper.Log("SendResponce again");
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				FetchProductsCont();
				yield break;
			}
		}
		
	}
	public void AutoConsumeTransactin(bool activate)
	{
		shop.AutoConsumeTransAct(activate);
		
	}
	public void AutoConsumeTransactinForce()
	{
		shop.ComleteAllTransAction();
		
	}
	
	void OnPurchaseCompleted(){
		FetchProducts();
	}
	
	void OnPurchaseFail(string error_code){

		// Fail listeners run for every failure code, including the already-owned case.
		EventDelegate.Execute(onFailPurchase);

		if (error_code == "7"){	//Already Owned
			RestorePurchase();
			
		}else{
			PopupStack.Instance.HideBlocker();
			// Read before CheckRestorePurchase clears it, so a failure during a restore shows only
			// the restore message.
			bool wasRestoring = markRestorePurchase;
			CheckRestorePurchase(RestoreSate.Fail);

			if (!wasRestoring && error_code != "-1005")
				PopupStack.Instance.OpenErrorPopup(Localization.Get("const_error_connection"));
		}
		
	}
	
	void OnPurchaseCancel(string sku){
		PopupStack.Instance.HideBlocker();
		CheckRestorePurchase(RestoreSate.Cancel);
	}

    /// <summary>
    /// Stays silent after the shop has reported the end of a restore, until CheckRestorePurchase
    /// resets the flag.
    /// </summary>
    public void SoundEffectPurchased(Product prod)
    {
        if (!restorePurchaseFinish){
            SoundExtensions.PlayEffect(purchasedEffect , true);
        }
    }
	
	void ShowSystemMessage(string message){
		// An empty message is logged as an exception instead of opening an empty popup.
		if (! string.IsNullOrEmpty(message)){
		    PopupStack.Instance.OpenErrorPopup(message);
		}
		else
		{
			DebugHelper.LogException(new Exception("message is null"));
		}
	}
}
