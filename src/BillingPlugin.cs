/*
 * Wraps a Java billing class on Android and turns its string callbacks into static C# events.
 * Awake, on the singleton instance only, fixes the GameObject's name and creates the Java object
 * with the public key and the debug-build flag. RequestPurchase forwards a product id to that
 * object. The On... handlers each take one string, parse it, and raise the matching event only
 * when it has subscribers.
 */
using UnityEngine;
using System;

public class BillingPlugin : SingletonBehaviour<BillingPlugin> {
	public enum ResponseCode {
		RESULT_OK = 0, 
		RESULT_USER_CANCELED = 1, 
		RESULT_SERVICE_UNAVAILABLE = 2, 
		RESULT_BILLING_UNAVAILABLE = 3, 
		RESULT_ITEM_UNAVAILABLE = 4, 
		RESULT_DEVELOPER_ERROR = 5, 
		RESULT_ERROR = 6 }
	
	public enum PurchaseState {
		PURCHASED = 0, 
		CANCELLED = 1, 
		REFUNDED = 2, 
		EXPIRED = 3 }
	
	public static event Action<bool> onBillingChecked;
	public static event Action<string, PurchaseState> onPurchaseStateChange;
	public static event Action<string, ResponseCode> onRequestPurchaseResponse;
	public static event Action<bool> onSubscriptionChecked;
	
	private AndroidJavaClass _BillingPluginClass;
	private AndroidJavaObject _BillingPluginObject;
	
	[SerializeField]
	private string _publicKey = string.Empty;
	
	public override void Awake() {
		base.Awake();
		
		if(this == instance) {
			name = "BillingPlugin";
			
			if (Application.platform == RuntimePlatform.Android) {
				_BillingPluginClass = new AndroidJavaClass("com.dalvetro.BillingPlugin");
				_BillingPluginObject = new AndroidJavaObject("com.dalvetro.BillingPlugin", _publicKey, Debug.isDebugBuild);
			}
		}
	}
	
	public void RequestPurchase(string id) {
		if (Application.platform == RuntimePlatform.Android) {
			// Off Android the call does nothing.
			_BillingPluginObject.Call("requestPurchase", id);
		}
	}
	
	void OnBillingChecked(string supported) {
		DebugUtils.Log("OnBillingChecked() supported: " + supported);
		if(onBillingChecked != null) {
			// bool.Parse accepts "true" or "false" in any letter case; any other text throws.
			onBillingChecked(bool.Parse(supported));
		}
	}
	
	void OnPurchaseStateChange(string details) {
		DebugUtils.Log("OnPurchaseStateChange() details: " + details);
		if(onPurchaseStateChange != null) {
			// The payload is the id and the value joined by '$'. For example "item$0" or
			// "item$PURCHASED" gives (item, PURCHASED), since Enum.Parse takes either the number
			// or the name.
			string[] split = details.Split('$');
			onPurchaseStateChange(split[0], (PurchaseState)Enum.Parse(typeof(PurchaseState), split[1]));
		}
	}
	
	void OnRequestPurchaseResponse(string details) {
		DebugUtils.Log("OnRequestPurchaseResponse() details: " + details);
		if(onRequestPurchaseResponse != null) {
			string[] split = details.Split('$');
			onRequestPurchaseResponse(split[0], (ResponseCode)Enum.Parse(typeof(ResponseCode), split[1]));
		}
	}
	
	void OnSubscriptionChecked(string supported) {
		DebugUtils.Log("OnSubscriptionChecked() supported: " + supported);
		if(onSubscriptionChecked != null) {
			onSubscriptionChecked(bool.Parse(supported));
		}
	}
}
