using System.Collections.Generic;
using System;

/// <summary>
/// Defines the expected outline for a payment method implementation
/// </summary>
public abstract class PaymentMethod
{
	public const string fakeReceipt = "ewoJInNpZ25hdHVyZSIgPSAiQWlCTmY4dVM2NU5nTUxtTlJ6emN0blBjcVk2ZytrOTZsdmpsR2dSenZQaFhxODEvVC94N3RDMlYrcXB4SGRLVVZBRlhrNWk3Vnc0WGRqN01DOGdWYm1uZllpYk02WUhQZmg5SVhBVnM3d3VwVzBGeEtMdlNLUTRVcDlOU2FWelY3UWVxN3RGNnltSGlQeXRHVlQxQ2xnOGdzL1pyTTFXdFBQL1ZBZHMzYWxuZEFBQURWekNDQTFNd2dnSTdvQU1DQVFJQ0NHVVVrVTNaV0FTMU1BMEdDU3FHU0liM0RRRUJCUVVBTUg4eEN6QUpCZ05WQkFZVEFsVlRNUk13RVFZRFZRUUtEQXBCY0hCc1pTQkpibU11TVNZd0pBWURWUVFMREIxQmNIQnNaU0JEWlhKMGFXWnBZMkYwYVc5dUlFRjFkR2h2Y21sMGVURXpNREVHQTFVRUF3d3FRWEJ3YkdVZ2FWUjFibVZ6SUZOMGIzSmxJRU5sY25ScFptbGpZWFJwYjI0Z1FYVjBhRzl5YVhSNU1CNFhEVEE1TURZeE5USXlNRFUxTmxvWERURTBNRFl4TkRJeU1EVTFObG93WkRFak1DRUdBMVVFQXd3YVVIVnlZMmhoYzJWU1pXTmxhWEIwUTJWeWRHbG1hV05oZEdVeEd6QVpCZ05WQkFzTUVrRndjR3hsSUdsVWRXNWxjeUJUZEc5eVpURVRNQkVHQTFVRUNnd0tRWEJ3YkdVZ1NXNWpMakVMTUFrR0ExVUVCaE1DVlZNd2daOHdEUVlKS29aSWh2Y05BUUVCQlFBRGdZMEFNSUdKQW9HQkFNclJqRjJjdDRJclNkaVRDaGFJMGc4cHd2L2NtSHM4cC9Sd1YvcnQvOTFYS1ZoTmw0WElCaW1LalFRTmZnSHNEczZ5anUrK0RyS0pFN3VLc3BoTWRkS1lmRkU1ckdYc0FkQkVqQndSSXhleFRldngzSExFRkdBdDFtb0t4NTA5ZGh4dGlJZERnSnYyWWFWczQ5QjB1SnZOZHk2U01xTk5MSHNETHpEUzlvWkhBZ01CQUFHamNqQndNQXdHQTFVZEV3RUIvd1FDTUFBd0h3WURWUjBqQkJnd0ZvQVVOaDNvNHAyQzBnRVl0VEpyRHRkREM1RllRem93RGdZRFZSMFBBUUgvQkFRREFnZUFNQjBHQTFVZERnUVdCQlNwZzRQeUdVakZQaEpYQ0JUTXphTittVjhrOVRBUUJnb3Foa2lHOTJOa0JnVUJCQUlGQURBTkJna3Foa2lHOXcwQkFRVUZBQU9DQVFFQUVhU2JQanRtTjRDL0lCM1FFcEszMlJ4YWNDRFhkVlhBZVZSZVM1RmFaeGMrdDg4cFFQOTNCaUF4dmRXLzNlVFNNR1k1RmJlQVlMM2V0cVA1Z204d3JGb2pYMGlreVZSU3RRKy9BUTBLRWp0cUIwN2tMczlRVWU4Y3pSOFVHZmRNMUV1bVYvVWd2RGQ0TndOWXhMUU1nNFdUUWZna1FRVnk4R1had1ZIZ2JFL1VDNlk3MDUzcEdYQms1MU5QTTN3b3hoZDNnU1JMdlhqK2xvSHNTdGNURXFlOXBCRHBtRzUrc2s0dHcrR0szR01lRU41LytlMVFUOW5wL0tsMW5qK2FCdzdDMHhzeTBiRm5hQWQxY1NTNnhkb3J5L0NVdk02Z3RLc21uT09kcVRlc2JwMGJzOHNuNldxczBDOWRnY3hSSHVPTVoydG04bnBMVW03YXJnT1N6UT09IjsKCSJwdXJjaGFzZS1pbmZvIiA9ICJld29KSW05eWFXZHBibUZzTFhCMWNtTm9ZWE5sTFdSaGRHVXRjSE4wSWlBOUlDSXlNREV5TFRBM0xUTXdJREUzT2pBMU9qRXlJRUZ0WlhKcFkyRXZURzl6WDBGdVoyVnNaWE1pT3dvSkluVnVhWEYxWlMxcFpHVnVkR2xtYVdWeUlpQTlJQ0ptT0RBMk9HWXhNRFExTlRVd05XWmtNR1JqWlRjd01qSXdZbVJtTW1Vd01EUXlOMk5qTjJReklqc0tDU0p2Y21sbmFXNWhiQzEwY21GdWMyRmpkR2x2YmkxcFpDSWdQU0FpTVRBd01EQXdNREExTXpZNE5qVTNPQ0k3Q2draVluWnljeUlnUFNBaU1TNHdMakFpT3dvSkluUnlZVzV6WVdOMGFXOXVMV2xrSWlBOUlDSXhNREF3TURBd01EVXpOamcyTlRjNElqc0tDU0p4ZFdGdWRHbDBlU0lnUFNBaU1TSTdDZ2tpYjNKcFoybHVZV3d0Y0hWeVkyaGhjMlV0WkdGMFpTMXRjeUlnUFNBaU1UTTBNelk1TXpFeE1qYzFOeUk3Q2draWNISnZaSFZqZEMxcFpDSWdQU0FpWTI5dExtRjViMmR2TG5GaExteHBaMmgwYzNCbFpXUmxjaTUwWlhOMElqc0tDU0pwZEdWdExXbGtJaUE5SUNJMU5ETTNNelEwTnpFaU93b0pJbUpwWkNJZ1BTQWlZMjl0TG1GNWIyZHZMbkZoTG14cFoyaDBjM0JsWldSbGNpSTdDZ2tpY0hWeVkyaGhjMlV0WkdGMFpTMXRjeUlnUFNBaU1UTTBNelk1TXpFeE1qYzFOeUk3Q2draWNIVnlZMmhoYzJVdFpHRjBaU0lnUFNBaU1qQXhNaTB3Tnkwek1TQXdNRG93TlRveE1pQkZkR012UjAxVUlqc0tDU0p3ZFhKamFHRnpaUzFrWVhSbExYQnpkQ0lnUFNBaU1qQXhNaTB3Tnkwek1DQXhOem93TlRveE1pQkJiV1Z5YVdOaEwweHZjMTlCYm1kbGJHVnpJanNLQ1NKdmNtbG5hVzVoYkMxd2RYSmphR0Z6WlMxa1lYUmxJaUE5SUNJeU1ERXlMVEEzTFRNeElEQXdPakExT2pFeUlFVjBZeTlIVFZRaU93cDkiOwoJImVudmlyb25tZW50IiA9ICJTYW5kYm94IjsKCSJwb2QiID0gIjEwMCI7Cgkic2lnbmluZy1zdGF0dXMiID0gIjAiOwp9";
	
	Action<PaymentResponse> activeCallback;
	string activeProductId;
	
#region public interface
	
	public PaymentMethod()
	{
		activeCallback = null;
		activeProductId = string.Empty;
	}
		
	internal bool BuyItem(ItemInfo item, System.Action<PaymentResponse> callback)
	{
		bool success = false;
		if (this.activeCallback == null && callback != null)
		{
			success = SendItemRequest(item);
			
			if (success)
			{
				this.activeCallback = callback;
				this.activeProductId = item.storeIdentifier;
			}
		}
		
		return success;
	}
	
	public abstract void Activate();
	public abstract void Deactivate();
	
#endregion
	
	
	protected abstract bool SendItemRequest(ItemInfo item);
	
	protected void OnPurchaseSuccess(string productId, PaymentResponse.PurchaseVerification verify)
	{
		CallbackResponse(new PaymentResponse(PaymentResponse.Type.SUCCESSFUL, productId, verify));
	}
	
	protected void OnPurchaseFail(string productId)
	{
		CallbackResponse(new PaymentResponse(PaymentResponse.Type.FAILED, productId));
	}
	
	protected void OnPurchaseCancel(string productId)
	{
		CallbackResponse(new PaymentResponse(PaymentResponse.Type.CANCELLED, productId));
	}
	
	private void CallbackResponse(PaymentResponse resp)
	{
		if (this.activeCallback != null && resp.storeIdentifier == this.activeProductId)
		{
			this.activeCallback(resp);
			this.activeCallback = null;
			this.activeProductId = string.Empty;
		}
		else {
			
			UnityEngine.Debug.LogError("Purchase protocol failed.  Unexepected product ID or no callback assigned");
			if (this.activeCallback != null)
			{
				UnityEngine.Debug.Log("expected: " + this.activeProductId + ", got: " + resp.storeIdentifier);
			}
		}
	}
	
	
	public class ItemInfo
	{
		float cashCost;
		string _storeId;
		
		public ItemInfo(float cashCost_, string ios, string android, string fake)
		{
			this.cashCost = cashCost_;
			
			#if UNITY_IPHONE
			this._storeId = ios;
			#elif UNITY_ANDROID || UNITY_EDITOR
			this._storeId = android;
			#else
			this._storeId = fake;
			#endif
		}
		
		
		/// <summary>
		/// The cost, in cash, of the item
		/// </summary>
		public float cost { get { return this.cashCost; } }
		
		/// <summary>
		/// The store specific identifier for our item
		/// </summary>
		public string storeIdentifier { get
			{
				return this._storeId;
			}
		}
	}	
}

/// <summary>
/// Item purchase attempt response.
/// </summary>
public class PaymentResponse
{
	public enum Type
	{
		SUCCESSFUL,
		CANCELLED,
		FAILED,
	}
	
	public interface PurchaseVerification
	{
		void PopulateVerificationParameters(ref Dictionary<string, string> verificationParameters);
	}
	
	//whether the iOS store is in sandbox mode (if we're connecting to Apple's test environment)
	public static bool inIOSSandbox = true;
	
	public PurchaseVerification verification;
	
	public Type type;
	public string storeIdentifier;

    public PaymentResponse(Type type_, string id, PurchaseVerification verify = null)
	{
		this.type = type_;
		this.storeIdentifier = id;
		this.verification = verify;
	}
}
