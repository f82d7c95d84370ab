/*
 * Drives one store slot's child widgets from item data and forwards the slot's presses to the
 * "Store" object's StoreManager. Start looks up each child by the path "<slot name>/<child>",
 * hides them all and finds the store, so every other method needs Start to have run first. The
 * Assign overloads and AssignCanPurchase turn on only the widgets an item needs, on top of that
 * hidden state. AssignOwnCount and the purchase-state methods share baseOffset and bOffsetSet: the
 * first moves the buttons down, and the others move them back. Press handlers report nItemIndex,
 * the index from the last Assign, to the store.
 */
using UnityEngine;
using System.Globalization;

public class StoreSlotHelper : MonoBehaviour
{
    GameObject ActiveBoxBackground;
    GameObject ActiveCheckBox;
    GameObject BannerBgrd;
    GameObject BannerLabel;
    GameObject ButtonsRoot;
    GameObject ComingSoonLabel;
    GameObject CountBackground;
    GameObject CountLabel;
    GameObject ItemSprite;
    GameObject NewTag;
    GameObject Highlight;
    GameObject PriceLabel;
    GameObject PriceTag_Blank;
    GameObject PriceTag_Crystals;
    GameObject PriceTag_Gold;
    GameObject StoreManager;
    GameObject YouOwnLabel;
    GameObject Lock;

	/// <summary>
	/// Used for the price text whenever the price is in crystals; every other price is drawn white.
	/// </summary>
	Color crystalColor = new Color(0.458f, 0.263f, 0.102f);

    /// <summary>
    /// Button position saved before AssignOwnCount moves the buttons, so they can be put back
    /// exactly.
    /// </summary>
    Vector3 baseOffset;
    /// <summary>
    /// Index passed in by the last Assign and sent back to StoreManager on purchase or activation.
    /// </summary>
    int nItemIndex;
    /// <summary>
    /// True while the buttons sit at the shifted position. It stops a second shift from stacking
    /// and tells the reset code there is something to restore.
    /// </summary>
    bool bOffsetSet;

    public string title;
    public string description;

	/// <summary>
	/// Each child is found by its full path under this slot's name. If a child is missing, the
	/// field stays null and HideAll throws on its first use.
	/// </summary>
	void Start ()
    {
        ActiveBoxBackground = GameObject.Find(this.gameObject.name + "/ActiveBox");
        ActiveCheckBox = GameObject.Find(this.gameObject.name + "/ActiveBoxChecked");
        BannerBgrd = GameObject.Find(this.gameObject.name + "/BannerBgrd");
        BannerLabel = GameObject.Find(this.gameObject.name + "/BannerLabel");
        ButtonsRoot = GameObject.Find(this.gameObject.name + "/Buttons");
        ComingSoonLabel = GameObject.Find(this.gameObject.name + "/ComingSoonLabel");
        CountBackground = GameObject.Find(this.gameObject.name + "/CountBackground");
        CountLabel = GameObject.Find(this.gameObject.name + "/CountLabel");
        ItemSprite = GameObject.Find(this.gameObject.name + "/Item");
        NewTag = GameObject.Find(this.gameObject.name + "/NewTag");
        Highlight = GameObject.Find(this.gameObject.name + "/Highlight");
        PriceLabel = GameObject.Find(this.gameObject.name + "/PriceLabel");
        PriceTag_Blank = GameObject.Find(this.gameObject.name + "/PriceTag_Blank");
		PriceTag_Crystals = GameObject.Find(this.gameObject.name + "/PriceTag_Crystals");
        PriceTag_Gold = GameObject.Find(this.gameObject.name + "/PriceTag_Gold");
		YouOwnLabel = GameObject.Find(this.gameObject.name + "/YouOwnLabel");
        Lock = GameObject.Find(this.gameObject.name + "/Lock");

        HideAll();
        // Looked up after HideAll, so the slot's widgets are already hidden when the store
        // reference becomes available.
        StoreManager = GameObject.Find("Store");
    }

    /// <summary>
    /// Resets the slot to blank. The Assign overloads only switch widgets on, so anything they skip
    /// stays hidden from here.
    /// </summary>
    public void HideAll()
    {
        ActiveBoxBackground.SetActiveRecursively(false);
        ActiveCheckBox.SetActiveRecursively(false);
        BannerBgrd.SetActiveRecursively(false);
        BannerLabel.SetActiveRecursively(false);
        ButtonsRoot.SetActiveRecursively(false);
        ComingSoonLabel.SetActiveRecursively(false);
        CountBackground.SetActiveRecursively(false);
        CountLabel.SetActiveRecursively(false);
        ItemSprite.SetActiveRecursively(false);
        NewTag.SetActiveRecursively(false);
        Highlight.SetActiveRecursively(false);
        PriceLabel.SetActiveRecursively(false);
        PriceTag_Blank.SetActiveRecursively(false);
		PriceTag_Crystals.SetActiveRecursively(false);
        PriceTag_Gold.SetActiveRecursively(false);
        YouOwnLabel.SetActiveRecursively(false);
        Lock.SetActiveRecursively(false);
    }

    public void RemoveNewTag()
    {
        NewTag.active = false;
    }

    /// <summary>
    /// Toggles this object's own UIDragObject and then every one found by GetComponentsInChildren.
    /// That search also returns this object's own component, so it is set twice to the same value.
    /// </summary>
    public void ActivateDrag(bool enable)
    {
        GetComponent<UIDragObject>().enabled = enable;
        UIDragObject[] dragObjects = GetComponentsInChildren<UIDragObject>();
        foreach(UIDragObject drag in dragObjects)
        {
            drag.enabled = enable;
        }
    }

    /// <summary>
    /// Copies the atlas and sprite name from the item's sprite onto the slot's Item sprite, then
    /// resizes it to the new sprite's pixel size.
    /// </summary>
    void AssignSprite(UISprite sprite)
    {
        UISprite slotSprite = ItemSprite.GetComponent<UISprite>();
        slotSprite.atlas = sprite.atlas;
        slotSprite.spriteName = sprite.spriteName;
        slotSprite.MakePixelPerfect();
    }

    /// <summary>
    /// The empty box shows only when activation is offered and the item is not yet active. The
    /// check mark shows whenever the item is active, even if showActive is false.
    /// </summary>
    public void AssignActive(bool showActive, bool isActive)
    {
        ActiveBoxBackground.SetActiveRecursively(showActive && !isActive);
        ActiveCheckBox.SetActiveRecursively(isActive);
    }

    public void AssignCanActivate()
    {
        ActiveBoxBackground.SetActiveRecursively(true);
    }

   	/// <summary>
   	/// The buttons move down 20 units only on the first call after a reset. Later calls keep that
   	/// position and just update the label.
   	/// </summary>
   	public void AssignOwnCount(int nCount)
	{
		// alter the offset of the purchase buttons
		if (!bOffsetSet)
		{
			baseOffset = ButtonsRoot.transform.localPosition;
			Vector3 vOffset = baseOffset;
			vOffset.y -= 20;
			ButtonsRoot.transform.localPosition = vOffset;
			bOffsetSet = true;
		}
		
		YouOwnLabel.SetActiveRecursively(true);
		// With "N0" and the invariant culture, 12345 shows as "You own: 12,345".
		YouOwnLabel.GetComponent<UILabel>().text = "You own: " + (nCount).ToString("N0", CultureInfo.InvariantCulture);
	}

    /// <summary>
    /// Sets the price tag, price text and buy buttons for a non-currency item. The price label
    /// starts white and turns crystalColor only for crystal prices.
    /// </summary>
    public void AssignCanPurchase(StoreInfo.NonCurrencyItem item, bool canPurchase)
    {
        // color
        PriceLabel.GetComponent<UILabel>().color = Color.white;

        if (canPurchase && item != null)
        {
			PriceTag_Crystals.SetActiveRecursively(item.costUnit == StoreInfo.CurrencyType.Crystals);
            PriceTag_Gold.SetActiveRecursively(item.costUnit == StoreInfo.CurrencyType.Gold);
            PriceLabel.GetComponent<UILabel>().text = item.cost.ToString("N0", CultureInfo.InvariantCulture);

            // Applied after the white reset above, so a crystal price ends up coloured and a gold
            // price stays white.
            if (item.costUnit == StoreInfo.CurrencyType.Crystals)
		        PriceLabel.GetComponent<UILabel>().color = crystalColor;
        }
        else
        {
			PriceTag_Crystals.SetActiveRecursively(false);
            PriceTag_Gold.SetActiveRecursively(false);
        }

		// put the buttons back
		if (bOffsetSet)
		{
			// Undoes the shift made by AssignOwnCount, which lets the count overload of Assign
			// call AssignOwnCount afterwards and shift from a clean base.
			ButtonsRoot.transform.localPosition = baseOffset;
			bOffsetSet = false;
		}
		
        // Clears the tag here; the Assign that calls this method sets it again afterwards when the
        // item qualifies.
        NewTag.active = false;
        PriceLabel.SetActiveRecursively(canPurchase);
        // Buttons need both canPurchase and a lock level no higher than the highest completed
        // story level. For example, lockedLevel 5 with 4 completed keeps them hidden.
        ButtonsRoot.SetActiveRecursively(canPurchase && !(item.lockedLevel > MapScreen.GetMaxCompletedStoryLevel()));
    }

    /// <summary>
    /// Fills the slot for a non-currency item. AssignCanPurchase runs before the lock and new-tag
    /// lines because it clears NewTag.
    /// </summary>
    public void Assign(StoreInfo.NonCurrencyItem item, bool showActive, bool isActive, int index, bool canPurchase)
    {
        nItemIndex = index;
        title = item.itemName;
        description = item.description;

        AssignSprite(item.sprite); 
        ItemSprite.SetActiveRecursively(true);

        AssignActive(showActive, isActive);
        AssignCanPurchase(item, canPurchase);

        // An empty banner description leaves the banner hidden.
        if (item.bannerDescription.Length > 0)
        {
            ShowBanner(item.bannerDescription);
        }

        // Same rule as the buttons: the lock shows while lockedLevel is above the highest
        // completed story level.
        Lock.active = item.lockedLevel > MapScreen.GetMaxCompletedStoryLevel();

        // The NEW tag shows only for new items when neither activation flag is set.
        NewTag.active = item.NewItem && !showActive && !isActive;
    }


    /// <summary>
    /// Adds a quantity badge and an owned count to the basic Assign. A negative playerOwnsCount
    /// skips the owned label, and zero still shows "You own: 0".
    /// </summary>
    public void Assign(StoreInfo.NonCurrencyItem item, int playerOwnsCount, bool showActive, bool isActive, int index, bool canPurchase)
    {
        if (item.quantity > 1)
        {
        	CountBackground.SetActiveRecursively(true);
        	CountLabel.SetActiveRecursively(true);

			// Integer division truncates: quantity 1500 shows "x1k", 999 shows "x999", and a
			// quantity of 1 or less leaves the badge hidden.
			if (item.quantity > 999)
			{
				int truncated_amt = item.quantity/1000;
				
				CountLabel.GetComponent<UILabel>().text = "x" + truncated_amt + "k";
			}
			else
			{
				CountLabel.GetComponent<UILabel>().text = "x" + item.quantity;
			}
        }

        // Nothing owned means nothing to activate, so both activation widgets stay off.
        if (playerOwnsCount == 0)
        {
            showActive = false;
            isActive = false;
        }

        // This runs first because its purchase step restores the buttons; AssignOwnCount after it
        // then shifts them down once.
        Assign(item, showActive, isActive, index, canPurchase);

        if (playerOwnsCount >= 0)
        {
            AssignOwnCount(playerOwnsCount);
        }
    }

    /// <summary>
    /// Fills the slot for a currency pack. It repeats the badge logic of the count overload and
    /// prices the pack through SetPriceLabel.
    /// </summary>
    public void Assign(StoreInfo.CurrencyItem item, int index)
    {
        // color
        PriceLabel.GetComponent<UILabel>().color = Color.white;

        if (item.quantity > 1)
        {
        	CountBackground.SetActiveRecursively(true);
        	CountLabel.SetActiveRecursively(true);

			if (item.quantity > 999)
			{
				int truncated_amt = item.quantity/1000;
				
				CountLabel.GetComponent<UILabel>().text = "x" + truncated_amt + "k";
			}
			else
			{
				CountLabel.GetComponent<UILabel>().text = "x" + item.quantity;
			}
        }

        nItemIndex = index;
        title = item.itemName;
        description = item.description;

        AssignSprite(item.sprite);
        ItemSprite.SetActiveRecursively(true);

		// A costDollars of zero or less leaves the price widgets as they were.
		if (item.costDollars > 0)
		{
		    SetPriceLabel(item.costDollars);
            
            // Currency tag and colour apply only when neither build flag is set. Otherwise
            // SetPriceLabel has already shown the blank tag with a "$ " price.
            if (!_Globals.isGoogleBuild && !_Globals.isRetailBuild)
            {
    			PriceLabel.GetComponent<UILabel>().color = item.currencyType == StoreInfo.CurrencyType.Crystals ? crystalColor : Color.white;
    	        PriceTag_Crystals.SetActiveRecursively(item.currencyType == StoreInfo.CurrencyType.Crystals);
                PriceTag_Gold.SetActiveRecursively(item.currencyType == StoreInfo.CurrencyType.Gold);
            }

		}

		// put the buttons back
		if (bOffsetSet)
		{
			ButtonsRoot.transform.localPosition = baseOffset;
			bOffsetSet = false;
		}

        // Unlike AssignCanPurchase, buttons here depend only on the lock level, with no purchase
        // flag.
        ButtonsRoot.SetActiveRecursively(item.lockedLevel <= MapScreen.GetMaxCompletedStoryLevel());
        
        if (item.bannerDescription.Length > 0)
        {
            ShowBanner(item.bannerDescription);
        }
    }

    public void ShowBanner(string displayString)
    {
        BannerBgrd.active = true;
        BannerLabel.active = true;
        BannerLabel.GetComponent<UILabel>().text = displayString;
    }

    /// <summary>
    /// With neither build flag, 1500 shows as "1,500" next to the currency tag set by the caller.
    /// With either flag, it shows as "$ 1,500" on the blank tag.
    /// </summary>
    public void SetPriceLabel(int nCost)
    {
        if (!_Globals.isGoogleBuild && !_Globals.isRetailBuild)
        {
            PriceLabel.GetComponent<UILabel>().text = nCost.ToString("N0", CultureInfo.InvariantCulture);
        }
        else
        {
            // The blank tag is only switched on here, and HidePriceLabel switches it off.
            PriceTag_Blank.SetActiveRecursively(true);
            PriceLabel.GetComponent<UILabel>().text = "$ " + nCost.ToString("N0", CultureInfo.InvariantCulture);
        }

        PriceLabel.SetActiveRecursively(true);
    }

    /// <summary>
    /// Shows any preformatted string on the blank tag, without the digit grouping the int overload
    /// applies.
    /// </summary>
    public void SetPriceLabel(string displayString)
    {
        PriceTag_Blank.SetActiveRecursively(true);
        PriceLabel.GetComponent<UILabel>().text = displayString; 
        PriceLabel.SetActiveRecursively(true);
    }

    public void HidePriceLabel()
    {
        PriceTag_Blank.SetActiveRecursively(false);
        PriceLabel.SetActiveRecursively(false);
    }

    public void DeactivateHighlight()
    {
        Highlight.SetActiveRecursively(false);
    }

    /// <summary>
    /// Selects and highlights the slot first, then asks the store to buy the item at nItemIndex.
    /// </summary>
    void ButtonPress()
    {
        SlotBackgroundPress();
        StoreManager.GetComponent<StoreManager>().ItemPurchase(nItemIndex);
    }

    /// <summary>
    /// Passes the slot object itself, not its index, so the store knows which slot was pressed. The
    /// highlight stays on until DeactivateHighlight is called.
    /// </summary>
    void SlotBackgroundPress()
    {
        StoreManager.GetComponent<StoreManager>().ItemSelected(this.gameObject);

        Highlight.SetActiveRecursively(true);
    }

    /// <summary>
    /// Reports only the index and changes no widget here.
    /// </summary>
    void SlotActivePress()
    {
        StoreManager.GetComponent<StoreManager>().ItemActivated(nItemIndex);
    }
}
