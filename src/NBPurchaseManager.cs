using System.Collections.Generic;

/// <summary>
/// Store front over OuyaSDK: asks the store for the products that TDPurchasePage sells and keeps
/// their details for the price and description labels.
/// </summary>
public class NBPurchaseManager
{
	private static Dictionary<string, OuyaSDK.Product> _products = new Dictionary<string, OuyaSDK.Product>();

	public static void Init()
	{
		OuyaSDK.OnProductListReceived -= HandleProductList;
		OuyaSDK.OnProductListReceived += HandleProductList;

		// "FREE" is the daily video, not a store product, and empty slots are null.
		List<string> ids = new List<string>();
		foreach (string id in TDPurchasePage.prodIds) {
			if (id != null && !id.Equals("FREE")) {
				ids.Add(id);
			}
		}
		OuyaSDK.requestProductList(ids.ToArray());
	}

	private static void HandleProductList(List<OuyaSDK.Product> products)
	{
		foreach (OuyaSDK.Product p in products) {
			_products[p.identifier] = p;
		}
	}

	/// <summary>
	/// Empty until the store has answered with the product.
	/// </summary>
	public static string PriceStringForProduct(string productId)
	{
		return _products.ContainsKey(productId) ? _products[productId].formattedPrice : string.Empty;
	}

	public static string DescriptionForProduct(string productId)
	{
		return _products.ContainsKey(productId) ? _products[productId].description : string.Empty;
	}

	public static void RestorePurchases()
	{
		OuyaSDK.requestReceiptList();
	}
}
