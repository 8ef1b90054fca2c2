using UnityEngine;

/// <summary>
/// Sample <see cref="InAppPurchasesStore"/> implementation.  This class
/// defines &amp; populates our store.  Must be a subset of the Apple GameKit
/// data.
/// </summary>
public class SampleInAppPurchaseStore : InAppPurchasesStore<SampleInAppPurchaseStore.StoreItemType>
{

	public enum StoreItemType
	{
		BICYCLE,
		MOTORCYCLE,
		CAR,
	}

	public SampleInAppPurchaseStore()
	{
	}

	/// <summary>
	/// Each build keeps one id: the iOS id when UNITY_IPHONE is defined, otherwise the Android id
	/// on Android or in the editor.
	/// </summary>
	protected override void BuildItems()
	{
		AddItem(StoreItemType.BICYCLE, 0.99f, "com.belvavia.ios.bike", "android.bike");
		AddItem(StoreItemType.MOTORCYCLE, 1.99f, "com.belvavia.ios.motorbike", "android.motorbike");
		AddItem(StoreItemType.CAR, 2.99f, "com.belvavia.ios.car", "android.car");
	}
}
