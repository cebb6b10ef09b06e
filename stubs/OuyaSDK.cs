// Stand-in for the OUYA store SDK. Product details come from the catalog file ouya_catalog.json
// (stubs/, copied beside the program). Nothing has been paid for here: the receipt list is always
// empty. Answers arrive at once, through the events below.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

public static class OuyaSDK
{
    public class Product
    {
        public string identifier;
        public string name;
        public string description;
        public double price;

        public string formattedPrice
        {
            get { return "$" + price.ToString("0.00", CultureInfo.InvariantCulture); }
        }
    }

    public static event Action<List<Product>> OnProductListReceived;
    // The ids of the products bought, always none here.
    public static event Action<List<string>> OnReceiptsReceived;

    public static bool isIAPInitComplete()
    {
        return true;
    }

    public static void requestProductList(string[] ids)
    {
        string file = Path.Combine(AppContext.BaseDirectory, "ouya_catalog.json");
        List<Product> catalog = JsonConvert.DeserializeObject<List<Product>>(File.ReadAllText(file));
        List<Product> products = new List<Product>();
        foreach (Product p in catalog)
        {
            if (Array.IndexOf(ids, p.identifier) >= 0)
            {
                products.Add(p);
            }
        }
        if (OnProductListReceived != null)
        {
            OnProductListReceived(products);
        }
    }

    public static void requestReceiptList()
    {
        if (OnReceiptsReceived != null)
        {
            OnReceiptsReceived(new List<string>());
        }
    }
}
