/*
 * Holds store products as records of product ID, coin reward and formatted price. They are kept in
 * a static shared list and in a separate per-component list on MyClassName. IsProductID is an
 * exact, case-sensitive string comparison.
 */
using UnityEngine;
using System.Collections.Generic;

public class CachedIABInventory
{
    public string ProductID;
    public int CoinReward;
    public string FormattedPrice;

    /// <summary>
    /// Shared by the whole program and separate from each MyClassName component's own list.
    /// </summary>
    public static List<CachedIABInventory> IABInventory = new List<CachedIABInventory>();

    public CachedIABInventory(string InProductID, int InCoinReward, string InFormattedPrice)
    {
        ProductID = InProductID;
        CoinReward = InCoinReward;
        FormattedPrice = InFormattedPrice;
    }

    public bool IsProductID(string InProductID)
    {
        return InProductID == ProductID;
    }
}


public class MyClassName : MonoBehaviour {

    public List<CachedIABInventory> IABInventory = new List<CachedIABInventory>();
}
