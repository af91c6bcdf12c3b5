/*
 * Fallback shop for products without an external price: Purchase only shows a message, and a code
 * 200 response reports completion.
 */
using System;

public class ShopInternal : ShopBase
{
	public ShopInternal() : base()
	{
	}
	
	string GenerateTxnID()
	{
		return System.Guid.NewGuid().ToString();
	}
	
	public void Purchase(Product item, bool vip) {
		PopupStack.Instance.ShowMessage("Product has no external price"); 
	}
	
	private void OnPurchase(ShopPurchaseResponse response){
		if (response.code == 200)
			purchaseCompleteEvent(response.sku);
	}

} 
