using UnityEngine;

/// <summary>
/// <para>The store's catalogue: each category and the items in it, read by StoreManager and StoreSlotHelper.</para>
/// <para>The values are set in the scene.</para>
/// </summary>
public class StoreInfo : MonoBehaviour
{
    public enum CurrencyType
    {
        Gold,
        Crystals
    }

    /// <summary>
    /// An item that gives gold or crystals: bought in-app, earned through Tapjoy offers,
    /// or (on builds without in-app purchases) exchanged for the other currency.
    /// </summary>
    [System.Serializable]
    public class CurrencyItem
    {
        public string itemName = string.Empty;
        public string description = string.Empty;
        public string bannerDescription = string.Empty;   // shown on a banner over the slot when not empty
        public UISprite sprite;
        public int quantity;                                // how much gold or crystals the item gives
        public int costDollars;                             // price in dollars; for an exchange, in the other currency; 0 for an offer
        public CurrencyType currencyType;                   // for an exchange, the currency the price is paid in
        public string androidInAppID = string.Empty;        // product ID for Google or Amazon billing
        public string otherInAppID = string.Empty;          // "kindle" for an exchange, "tapjoy" for an offer
        public int lockedLevel;                             // story level that must be reached to buy it
    }

    /// <summary>
    /// An item bought with gold or crystals.
    /// </summary>
    [System.Serializable]
    public class NonCurrencyItem
    {
        public string itemName = string.Empty;
        public string description = string.Empty;
        public string bannerDescription = string.Empty;   // shown on a banner over the slot when not empty
        public UISprite sprite;
        public int quantity = 1;                            // how many come with one purchase
        public int cost;
        public CurrencyType costUnit;
        public bool NewItem;                                // tagged as new in the store
        public int lockedLevel;                             // story level that must be reached to buy it
    }

    [System.Serializable]
    public class PetItem : NonCurrencyItem
    {
        public M3Pet.PetType petType;
    }

    [System.Serializable]
    public class TileItem : NonCurrencyItem
    {
        public TileData.TileType tileType;
    }

    [System.Serializable]
    public class BackgroundTileItem : NonCurrencyItem
    {
        public M3BackTile.BackTileType backgroundTileType;
    }

    [System.Serializable]
    public class CurrencyCategory
    {
        public CurrencyItem[] items = new CurrencyItem[0];
    }

    [System.Serializable]
    public class PetCategory
    {
        public PetItem[] items = new PetItem[0];
    }

    [System.Serializable]
    public class TileCategory
    {
        public TileItem[] items = new TileItem[0];
    }

    [System.Serializable]
    public class BackgroundCategory
    {
        public BackgroundTileItem[] items = new BackgroundTileItem[0];
    }

    [System.Serializable]
    public class PotionCategory
    {
        public TileItem[] items = new TileItem[0];
    }

    // In-app purchases
    public CurrencyCategory goldCategory = new CurrencyCategory();
    public CurrencyCategory crystalsCategory = new CurrencyCategory();

    // Exchanges between gold and crystals, for builds without in-app purchases
    public CurrencyCategory kindleGoldCategory = new CurrencyCategory();
    public CurrencyCategory kindleCrystalsCategory = new CurrencyCategory();

    public PetCategory petsCategory = new PetCategory();
    public TileCategory specialTilesCategory = new TileCategory();
    public BackgroundCategory backgroundTilesCategory = new BackgroundCategory();
    public PotionCategory potionsCategory = new PotionCategory();
}
