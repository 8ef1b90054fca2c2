/*
 * Provides placeholder payment methods. The Android class only warns when created and inherits the
 * empty one. The empty one treats the store as always available and reports every item request as
 * a successful purchase one second later.
 */
using System.Collections.Generic;
using UnityEngine;

public class AndroidPaymentMethod : EmptyPaymentMethod
{
	public AndroidPaymentMethod ()
	{
		Debug.LogWarning("Android payment method created, but not properly setup.  See Readme.");
	}
}

public class EmptyPaymentMethod : PaymentMethod
{
	public EmptyPaymentMethod()
	{
	}
	
	protected override bool SendItemRequest(ItemInfo item)
	{
		// simulate a succesful transaction 1 second from now
		AyUtil.CallLater(1, ()=> {
			// The success callback passes the item's store identifier. The base class records that
			// identifier as the expected product once this method returns true, so the later
			// response matches it.
			this.OnPurchaseSuccess(item.storeIdentifier, new EmptyPaymentVerification() );
		});
		
		// assume the store is always available & responsive, so return immediately
		return true;
	}
	
	public override void Activate()
	{
		Debug.Log("Empty Payment method activated.  All payment requests are returned true.");
	}
	
	public override void Deactivate()
	{
	}
	
	private class EmptyPaymentVerification : PaymentResponse.PurchaseVerification {
		public void PopulateVerificationParameters(ref Dictionary<string, string> verificationParameters)
		{	}
	}
}
