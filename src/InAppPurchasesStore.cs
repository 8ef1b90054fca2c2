using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class InAppPurchasesStore<TItemEnum> where TItemEnum : struct
{
	const int STORE_ITEM_COUNT = 6;

	PaymentMethod method;
	Dictionary<TItemEnum, PaymentMethod.ItemInfo> itemDictionary;
	
	public InAppPurchasesStore ()
	{
		method = BuildPaymentMethod();
		method.Activate();
				
		itemDictionary = new Dictionary<TItemEnum, PaymentMethod.ItemInfo>(STORE_ITEM_COUNT);
		
		BuildItems();
	}
	
	public bool BuyItem(TItemEnum itemToBuy, System.Action<PaymentResponse> callback) {
		
		if (!itemDictionary.ContainsKey(itemToBuy))
			return false;
		
		PaymentMethod.ItemInfo info = itemDictionary[itemToBuy];
		

		return method.BuyItem(info, callback);
	}
	
	public float GetCost(TItemEnum item)
	{
		return itemDictionary.ContainsKey(item)? itemDictionary[item].cost : 0;
	}
	
	protected abstract void BuildItems();
	
	protected void AddItem(TItemEnum itemName, float cost, string iosId, string androidId) {
		itemDictionary[itemName] = new PaymentMethod.ItemInfo(cost, iosId, androidId, itemName.ToString());
	}


	private static PaymentMethod BuildPaymentMethod()
	{
		PaymentMethod method= null;
		#if UNITY_IPHONE && !UNITY_EDITOR
		method = new IOSPaymentMethod();
		#elif UNITY_ANDROID || UNITY_EDITOR
		method = new AndroidPaymentMethod();
		#endif

		return method;
	}
	
	public void OnApplicationExit() {
		method.Deactivate();
		method = null;
	}
}
