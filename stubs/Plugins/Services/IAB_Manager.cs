// Stand-in for the IAB_Manager in-app billing asset: the store answers unpaid — it connects, but every purchase ends with the failure flag; only a test's own call marks an item bought.
using System.Collections.Generic;
using UnityEngine;

public class IAB_Manager : MonoBehaviour
{
	[System.Serializable]
	public class ItemDetails
	{
		public string ProductID;
	}

	public static IAB_Manager self;
	public static IAB_Manager Instance { get { return self; } }

	public static bool _billerInitialised;
	public static bool _billerNoError;
	public static bool _purchase_pending_flag;
	public static bool _purchase_complete_flag;
	public static bool _restoringTransactions;
	public static string _purchase_failed_flag = string.Empty;

	static readonly HashSet<string> bought = new HashSet<string>();

	public List<ItemDetails> ItemDetailsList = new List<ItemDetails>();

	int connectFrame, purchaseFrame;
	string purchasing;

	void Awake()
	{
		self = this;
		DontDestroyOnLoad(gameObject);
		_billerInitialised = _billerNoError = _purchase_pending_flag = _purchase_complete_flag = _restoringTransactions = false;
		_purchase_failed_flag = string.Empty;
		connectFrame = Time.frameCount;
	}

	void OnDestroy()
	{
		if ((object)self == this) self = null;
	}

	// The store's answers come on a later frame, as Google Play's would.
	void Update()
	{
		if (!_billerInitialised && Time.frameCount > connectFrame)
		{
			_billerInitialised = true;
			_billerNoError = true;
			Debug.Log("IAB_Manager: billing connected (stand-in: nothing can be bought)");
		}
		if (purchasing != null && Time.frameCount > purchaseFrame)
		{
			_purchase_failed_flag = "Purchase of " + purchasing + " failed: billing is not available.";
			Debug.Log("IAB_Manager: " + _purchase_failed_flag);
			purchasing = null;
		}
	}

	public void PurchaseItem(string productId)
	{
		Debug.Log("IAB_Manager.PurchaseItem: " + productId);
		_purchase_pending_flag = true;
		_purchase_complete_flag = false;
		purchasing = productId;
		purchaseFrame = Time.frameCount;
	}

	public static bool CheckPurchase(string productId) { return productId != null && bought.Contains(productId); }

	/// <summary>For tests only: marks an item as bought, as no purchase here can.</summary>
	public static void MarkBoughtForTest(string productId) { bought.Add(productId); }
	/// <summary>For tests only: forgets every item that MarkBoughtForTest marked.</summary>
	public static void ClearBoughtForTest() { bought.Clear(); }
}
