/*
 * Keeps a static catalogue of five purchasable products, built once in the static constructor.
 * Each product maps a store product id to an icon name and the number of runes it grants, and
 * every title is left empty. Callers look products up by id, which returns the first match or
 * null, or by position using Count.
 */
using UnityEngine;
using System.Collections.Generic;

public static class DEInAppPurchases
{
	public static readonly string googlePlayKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	
	private static List<IAPData> list;
	
	static DEInAppPurchases() {
		list = new List<IAPData>();
		list.Add(new IAPData("com.renroza.dark.iap_0", string.Empty , "icon_crystals_iap_0", 500));
		list.Add(new IAPData("com.renroza.dark.iap_1", string.Empty , "icon_crystals_iap_1", 1200));
		list.Add(new IAPData("com.renroza.dark.iap_2", string.Empty , "icon_crystals_iap_2", 2500));
		list.Add(new IAPData("com.renroza.dark.iap_3", string.Empty , "icon_crystals_iap_3", 6500));
		list.Add(new IAPData("com.renroza.dark.iap_4", string.Empty , "icon_crystals_iap_4", 14000));
	}
	
	/*************************** IAP DATA *******************************/
	public class IAPData {
		public string productId;
		public string title;
		public string icon;
		public int runes;
		
		public IAPData(string productId, string title, string icon, int runes)
		{
			this.productId = productId;
			this.title = title;
			this.icon = icon;
			this.runes = runes;
		}
	}
	
	public static IAPData GetData(string productId)
	{
		for (int i = 0; i < list.Count; ++i) {
			if (list[i].productId == productId) {
				return list[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Only the upper bound is checked, so an index of Count or more gives null, while a negative
	/// index reaches List indexing, which throws.
	/// </summary>
	public static IAPData GetData(int index)
	{
		if (index < list.Count) {
			return list[index];
		}
		
		return null;
	}
	
	public static int Count()
	{
		return list.Count;
	}
}
