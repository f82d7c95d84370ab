using UnityEngine;

/// <summary>
/// This script handles all logic for the store 
/// </summary>
public class StoreManager : MonoBehaviour
{
    // Global constants
    private const int numSlots = 26; // Based on TwoByFourStore4c.png
    private const int numCategories = 6; // Gold,Crystals,Pets,Other,Free,Tiles
   
   // The Main Menu controller
    public MainMenuManager goMenuMgr;

    // Store currency display
    public GameObject goldLabel;
    public GameObject crystalsLabel;
         
    // Prefab that is referenced for all data
    public StoreInfo storeInfo;
    
    // Controls storage/retrieval of player data
    public PrefHelper prefHelper;
    
    // These game objects must all be assigned via the UI editor  
    public GameObject goMainButtons; // Hide main buttons during store
    public GameObject goQuestRoot; // Hide quest scroll during store
    public GameObject MoreCrystalsGroup; // Contains array (8) of purchasable items that lead to more info
    public GameObject SmallDescriptionGroup;
    public GameObject SmallDescriptionGroupText;
    public GameObject LargeDescriptionGroup;
    public GameObject LargeDescriptionGroupText;
    public GameObject ButtonGift;
    public GameObject GridObject;
    public GameObject CategoryGridObject;
    public GameObject CategoryLabel;
    public GameObject goPopupWindow; // Normal store popup if player tries to display the main panel in the game, which will forfit the level
    public GameObject[] StoreCategorySlots = new GameObject[numCategories]; // Array (6) of Category buttons: 0 = gold, 1 = crystals, 2 = pets, 3 = items, 4 = tiles, 5 = potions
    private GameObject[] ItemSlots = new GameObject[numSlots]; // Array (26) of Item Slots fit to screen
    public MessagePopup messagePopup; // Special non-blocking popup prefab for other info
    public TapjoyHelpers tapjoy;
    public AudioClip purchaseGoldSound;
    public AudioClip purchaseCrystalsSound;
    public GiftManager giftManager; // Controls gift code entry and validation
    public GameObject dropDownDialog; // Asks user if they would like to submit a gift code or get one

    /// <summary>
    /// 0 means no category is active. Valid categories are 1 to numCategories, and code that
    /// indexes arrays subtracts 1.
    /// </summary>
    private int currentCategory = 0; // From 1 - numCategories: indicates which category is currently active
    
    private float timeSinceTapjoyUpdate = 0.0f;

    // Player store data    
    private int currCoins { get; set; } // Currency total
    private int currCrystals { get; set; } // Currency total
    private int[] purchasedTiles; // Each item defined in TileData.TileType
    private bool[] purchasedBackgroundTiles; // Each item defined in M3BackTile.BackTileType
    private bool[] purchasedPets; // Each item defined in M3Pet.PetType
    private bool[] activeTiles; // Each item defined in TileData.TileType
    private int activeBackgroundTile; // Indexed into ArenaManager.backgroundTileData
    private int activePet; // Indexed into M3Pet.PetType
    private bool bHasLoaded = false; // Used so we don't save prefs when invalid
    private bool[] trackCategoryVisits = new bool[numCategories]; // Gold,Crystals,Pets,Items,Gifts,Tiles
    private bool tapjoyStoreAward = false; // Performs regular call tapjoy action visited store and awarded tapjoy points.
    private bool storeVisitAwared = false; // Tapjoy action has already been sent when the user visits the store

    bool enableInAppPurchase; // Set whether we are capable ot purchasing via IAP
    bool startInAppPurchaseSupport = true; // Set whether we want IAP at all

    bool startTapjoySupport = true; // Set whether we want Tapjoy support or not

    void Start()
    {
        for (int i = 0; i < numCategories; i++)
        {
             trackCategoryVisits[i] = false;
        }
        
        
        // Gather all the slot instances
        for (int i = 0; i < numSlots; i++)
        {
            string slotName = string.Format("PurchaseSlot{0}", i + 1);
            ItemSlots[i] = GameObject.Find(slotName);
            // Slots are found by name, PurchaseSlot1 to PurchaseSlot26. A missing slot is only
            // logged here, but throws later when it is accessed.
            if (ItemSlots[i] == null)
            {
                Debug.LogError(string.Format("Store could not find pref item slot {0}", slotName));
            }
        }
        
        // Nook builds have neither IAP nor Tapjoy. Both flags are cleared before anything checks
        // them.
        if (_Globals.isNookBuild)
        {
            //NOOK has no IAP plugin and no Tapjoy
            startTapjoySupport = false;
            startInAppPurchaseSupport = false;
            tapjoy.SetTapjoyEnabled(false);
        }
        if (startTapjoySupport && !_Globals.isNookBuild)
        {
            tapjoy.InitTapjoy(!_Globals.isGoogleBuild);
            TapjoyAndroidManager.getUpdatePointsEvent += getUpdatePointsEvent;
        }
        // These are static events. They are removed in OnDestroy so they are not raised into a
        // destroyed instance.
        PrefHelper.PrefsLoaded += OnPrefsLoaded;
        GiftManager.giftReceived += OnGiftReceived;
        GiftManager.giftFailed += OnGiftFailed;
    }

    public void SetupIAPServices()
    {
        if (startInAppPurchaseSupport == false)
            return;

        // Only Google and Kindle builds get billing set up. On any other build enableInAppPurchase
        // stays false, and HandleIAP does nothing.
        if (_Globals.isGoogleBuild)
        {
            SetupGoogleIAP();
        }
        else if (_Globals.isKindleBuild)
        {
            SetupAmazonIAP();
        }
    }

    // Start the Google billing service and listen for its results
    void SetupGoogleIAP()
    {
        string publicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        IABAndroid.init(publicKey);
        IABAndroidManager.purchaseSucceededEvent += purchaseIAPSucceededEvent;
        IABAndroidManager.billingSupportedEvent += SetEnableInAppPurchases;
    }

    // Per Amazon callback; provide a reference to ourselves for when purchases are complete
    //
    void SetupAmazonIAP()
    {
        AmazonIAPManager.purchaseSuccessfulEvent += purchaseAmazonIAPSucceededEvent;
        AmazonIAPManager.onSdkAvailableEvent += SetEnableAmazonInAppPurchases;
        AmazonIAPManager.itemDataRequestFinishedEvent += initiateItemDataRequestComplete;

        // Request the data of every currency item that can be bought in-app
        string[] skus = null;
        System.Collections.Generic.List<string> skuList = new System.Collections.Generic.List<string>();
        foreach (StoreInfo.CurrencyItem item in storeInfo.goldCategory.items)
        {
            // Items without an androidInAppID are skipped. Only goldCategory and crystalsCategory
            // are requested, not the kindle variants.
            if (!string.IsNullOrEmpty(item.androidInAppID))
            {
                skuList.Add(item.androidInAppID);
            }
        }
        foreach (StoreInfo.CurrencyItem item in storeInfo.crystalsCategory.items)
        {
            if (!string.IsNullOrEmpty(item.androidInAppID))
            {
                skuList.Add(item.androidInAppID);
            }
        }
        skus = skuList.ToArray();
        AmazonIAP.initiateItemDataRequest(skus);
    }

    void initiateItemDataRequestComplete(System.Collections.Generic.List<string> unavailableSkus, System.Collections.Generic.List<AmazonItem> availableItems)
    {
    }

    void SetEnableAmazonInAppPurchases(bool bEnabled)
    {
        enableInAppPurchase = bEnabled;
    }

    // Invoked when a purchase succeeds
    void purchaseAmazonIAPSucceededEvent(AmazonReceipt receipt)
    {
        // Amazon receipts go through the same handler as Google, so an Amazon SKU must equal the
        // item's androidInAppID.
        purchaseIAPSucceededEvent(receipt.sku);
    }

    void SetupiOSIAP()
    {
    }

    void HandleIAP(string itemSKU)
    {
        if (enableInAppPurchase == false)
            return;

        if (_Globals.isGoogleBuild)
        {
            IABAndroid.purchaseProduct(itemSKU);
        }
        else if (_Globals.isKindleBuild)
        {
            AmazonIAP.initiatePurchaseRequest(itemSKU);
        }
    }

    // Tapjoy points are turned into crystals
    void getUpdatePointsEvent(int points)
    {
        // All reported points are spent, then credited as crystals one to one, for example 25
        // points give 25 crystals. The spend call is made even when points is 0. Only a positive
        // amount triggers a save.
        TapjoyAndroid.spendTapPoints(points);
        if (points > 0)
        {
            MainMenuManager.PlayMenuSound(purchaseCrystalsSound);
            AddCrystals(points);
            SavePlayerInventory();
            prefHelper.WritePrefs();
        }
    }

    void OnDestroy()
    {
        if (_Globals.isGoogleBuild)
        {
            StopGoogleIAP();
        }
        else if (_Globals.isKindleBuild)
        {
            AmazonIAPManager.purchaseSuccessfulEvent -= purchaseAmazonIAPSucceededEvent;
            AmazonIAPManager.onSdkAvailableEvent -= SetEnableAmazonInAppPurchases;
        }

        // On Nook builds Start never subscribed, and startTapjoySupport is false there, so this
        // matches the subscribe.
        if (startTapjoySupport)
        {
            TapjoyAndroidManager.getUpdatePointsEvent -= getUpdatePointsEvent;
        }
        
        PrefHelper.PrefsLoaded -= OnPrefsLoaded;
        GiftManager.giftReceived -= OnGiftReceived;
        GiftManager.giftFailed -= OnGiftFailed;
    }

    void StopGoogleIAP()
    {
        IABAndroidManager.purchaseSucceededEvent -= purchaseIAPSucceededEvent;
        IABAndroidManager.billingSupportedEvent -= SetEnableInAppPurchases;
        IABAndroid.stopBillingService();
    }

    void OnPrefsLoaded( object obj, System.EventArgs args )
    {
        LoadPlayerInventory();
        
        // Load the saved redeem codes... only needed on start and only on users.
        string giftCodes = PlayerPrefsX.GetString("RedeemCodes", string.Empty, true);
        giftManager.SetPreviousGiftCodes(giftCodes);

        //Lets get what the featured app is now.
        TapjoyAndroid.getFeaturedApp();

        if (startTapjoySupport)
        {
        
            //Count the startups and show a full page ad once every cycle of startups
            int startupCount = PlayerPrefs.GetInt("BannerStartupCycling", 0);
            // The startup counter goes up on every prefs load. On Google builds it resets to 1
            // when it reaches 10 or more. Starting from 0, the first ad comes on the 11th load and
            // then on every 10th load. On other builds the counter only grows.
            bool showFullPageAd = _Globals.isGoogleBuild && startupCount >= 10;
            PlayerPrefs.SetInt("BannerStartupCycling", (showFullPageAd ? 1 : startupCount + 1));
            if (showFullPageAd)
			{
				// Invoke finds the method by name, so renaming DelayedAdDisplay silently stops the
				// ad. The 1 second delay runs on scaled game time.
				Invoke("DelayedAdDisplay", 1f);
			}
        }
        // Billing is set up only after prefs have loaded, once per PrefsLoaded event.
        SetupIAPServices();
    }
    
    void DelayedAdDisplay(){
        
        tapjoy.ShowFullPageAdOrOfferWall();
                
    }

    void OnApplicationPause( bool pause )
    {
        if (pause)
        {
            // A pause before the first load must not save. The fields would still be unset and
            // would overwrite valid prefs.
            if( bHasLoaded )
            {
                SavePlayerInventory();
                prefHelper.WritePrefs();
            }
        }
        else
        {
            // On resume, reload from prefHelper, which may have changed while the store was
            // closed.
            LoadPlayerInventory();
            if (startTapjoySupport)
            {
                // Request the features points just in case
                TapjoyAndroid.getTapPoints();
            }
            
        }
    }

    void OnApplicationQuit()
    {   
        if( bHasLoaded )
        {
            SavePlayerInventory();
            prefHelper.WritePrefs();
        }
    }

    private void DeactivateAllCategories()
    {
        for (int i = 0; i < numCategories; i++)
        {
            // Hide the highlighting square
            GameObject goHighlight = StoreCategorySlots[i].transform.FindChild("Highlight").gameObject;
            if (goHighlight)
            {
                goHighlight.SetActiveRecursively(false);
            }
        }

        // Without IAP, the gold tab is disabled and the category grid is re-laid out to close the
        // gap.
        if (!_Globals.isIAPBuild)
        {
            // Disable item since it's unavailable, then reposition
            StoreCategorySlots[0].SetActiveRecursively(false);
            CategoryGridObject.GetComponent<UIGrid>().Reposition();
        }

        // Activate the item slots, update their text to the appropriate data
        for (int i = 0; i < numSlots; i++)
        {
            // All 26 slots are re-enabled, then each category setup hides the ones it does not
            // use. SendMessage requires a HideAll receiver on each slot, or Unity logs an error.
            ItemSlots[i].SetActiveRecursively(true);
            ItemSlots[i].SendMessage("HideAll");
        }
    }

    private int SetupItemSlotsAsGold()
    {
        int activeSlots;
        int i;
        StoreInfo.CurrencyCategory goldCategory;

        if (_Globals.isIAPBuild)
        {
            goldCategory = storeInfo.goldCategory;
        }
        else
        {
            goldCategory = storeInfo.kindleGoldCategory;
        }

        // Scroll within range of our available items
        activeSlots = Mathf.Min(numSlots, goldCategory.items.Length);
        for (i = 0; i < activeSlots; i++)
        {            
            StoreSlotHelper slotHelper = ItemSlots[i].GetComponent<StoreSlotHelper>();
            StoreInfo.CurrencyItem item = goldCategory.items[i];
            slotHelper.Assign(item,i);            
            slotHelper.ActivateDrag(activeSlots > 8);                      
        }

        // Slots past the last item are hidden, so stale entries do not show.
        for (; i < numSlots; i++)
        {
            ItemSlots[i].SetActiveRecursively(false);
        }

        return activeSlots;
    }

    private int SetupItemSlotsAsCrystals()
    {
        int activeSlots;
        int i;
        StoreInfo.CurrencyCategory crystalsCategory;

        if (_Globals.isIAPBuild)
        {
            crystalsCategory = storeInfo.crystalsCategory;
        }
        else
        {
            crystalsCategory = storeInfo.kindleCrystalsCategory;
        }

        // Scroll within range of our available items
        activeSlots = Mathf.Min(numSlots, crystalsCategory.items.Length);
        for (i = 0; i < activeSlots; i++)
        {
            StoreSlotHelper slotHelper = ItemSlots[i].GetComponent<StoreSlotHelper>();
            StoreInfo.CurrencyItem item = crystalsCategory.items[i];
            
            // A hidden offer slot still counts in activeSlots and keeps its drag setting.
            if (!startTapjoySupport && item.otherInAppID == "tapjoy")
            {
                // Hide offer items when Tapjoy is unavailable
                ItemSlots[i].SetActiveRecursively(false);
            }
            else
            {
                slotHelper.Assign(item, i);
            }
            slotHelper.ActivateDrag(activeSlots > 8);
        }

        for (; i < numSlots; i++)
        {
            ItemSlots[i].SetActiveRecursively(false);
        }

        return activeSlots;
    }

    private int SetupItemSlotsAsPets()
    {
        int activeSlots;
        int i;
        StoreInfo.PetCategory petsCategory = storeInfo.petsCategory;

        // Scroll within range of our available items
        activeSlots = Mathf.Min(numSlots, petsCategory.items.Length);
        for (i = 0; i < activeSlots; i++)
        {
            StoreSlotHelper slotHelper = ItemSlots[i].GetComponent<StoreSlotHelper>();
            StoreInfo.PetItem item = petsCategory.items[i];
            // Pets show a buy option only while they are not owned.
            bool isPurchased = GetItemPurchased( item );                                    
            bool isActive = GetItemActiveStatus( item );
            slotHelper.Assign(item,isPurchased,isActive,i, !isPurchased );
            slotHelper.ActivateDrag(activeSlots > 8);
        }

        for (; i < numSlots; i++)
        {
            ItemSlots[i].SetActiveRecursively(false);
        }

        return activeSlots;
    }

    private int SetupItemSlotsAsItems()
    {
        int activeSlots;
        int i;
        var itemsCategory = storeInfo.specialTilesCategory;

        // Scroll within range of our available items
        activeSlots = Mathf.Min(numSlots, itemsCategory.items.Length);
        for (i = 0; i < activeSlots; i++)
        {
            StoreSlotHelper slotHelper = ItemSlots[i].GetComponent<StoreSlotHelper>();
            StoreInfo.TileItem item = itemsCategory.items[i];
            int count = GetItemPurchased( item );                        
            bool enableCount = ( count > 0 );
            bool isActive = GetItemActiveStatus( item );
            slotHelper.Assign(item,count,enableCount,isActive,i,true);            
            slotHelper.ActivateDrag(activeSlots > 8);
        }

        for (; i < numSlots; i++)
        {
            ItemSlots[i].SetActiveRecursively(false);
        }

        return activeSlots;
    }

    private int SetupItemSlotsAsBackgroundTiles()
    {
        int activeSlots;
        int i;
        StoreInfo.BackgroundCategory backgroundTilesCategory = storeInfo.backgroundTilesCategory;

        // Scroll within range of our available items
        activeSlots = Mathf.Min(numSlots, backgroundTilesCategory.items.Length);
        for (i = 0; i < activeSlots; i++)
        {
            StoreSlotHelper slotHelper = ItemSlots[i].GetComponent<StoreSlotHelper>();
            StoreInfo.BackgroundTileItem item = backgroundTilesCategory.items[i];
            bool isPurchased = GetItemPurchased( item );
            bool isActive = GetItemActiveStatus( item );              
            slotHelper.Assign(item,isPurchased,isActive,i,!isPurchased );
            slotHelper.ActivateDrag(activeSlots > 8);
        }

        for (; i < numSlots; i++)
        {
            ItemSlots[i].SetActiveRecursively(false);
        }

        return activeSlots;
    }

    private int SetupItemSlotsAsPotions()
    {
        int activeSlots;
        int i;
        StoreInfo.PotionCategory potionsCategory = storeInfo.potionsCategory;

        // Scroll within range of our available items
        activeSlots = Mathf.Min(numSlots, potionsCategory.items.Length);
        for (i = 0; i < activeSlots; i++)
        {
            StoreSlotHelper slotHelper = ItemSlots[i].GetComponent<StoreSlotHelper>();
            StoreInfo.TileItem item = potionsCategory.items[i];
            int count = GetItemPurchased( item );            
            bool isActive = GetItemActiveStatus( item );                 
            // For potions, owning any count counts as purchased, and buying is offered only at
            // count 0.
            slotHelper.Assign(item,(count>0),isActive,i,(count==0) );
            slotHelper.ActivateDrag(activeSlots > 8);
        }

        for (; i < numSlots; i++)
        {
            ItemSlots[i].SetActiveRecursively(false);
        }

        return activeSlots;
    }

    private void DeselectItems()
    {
        // Deselect all items
        for (int i = 0; i < numSlots; i++)
        {
            StoreSlotHelper slotHelper = ItemSlots[i].GetComponent<StoreSlotHelper>();
            slotHelper.DeactivateHighlight();
        }
    }

    // setup the dropdown menu
    private void OnClickGiftButton()
    {
        DeactivateAllCategories();

        // Deselect all items
        for (int i = 0; i < numSlots; i++)
        {

            ItemSlots[i].SetActiveRecursively(false);
        }

        messagePopup.SetActive(false);

        SetupGiftButtonDropDownDialog();
    }

    private void SetupGiftButtonDropDownDialog()
    {     
        //animate the giftButtonDialog with a tween from y Pos = 0 to - n
        // do a lil tween to keep it interesting
        DropDownDialog ddd = dropDownDialog.GetComponent<DropDownDialog>();
        if (ddd == null)
            return;

        // Every path that closes this dialog unsubscribes this handler again.
        DropDownDialog.PopupClosed += DismissGiftDialog;

        // enable the gameObject
        dropDownDialog.SetActiveRecursively(true);

        // enable the interface
        ddd.yesButton.SetActiveRecursively(true);
        ddd.noButton.SetActiveRecursively(true);

        // set the parent of the buttons to the dialog
        ddd.yesButton.GetComponent<UIButtonMessage>().target = gameObject;
        ddd.noButton.GetComponent<UIButtonMessage>().target = gameObject;

        // set the button text
        ddd.yesButtonText.text = "Redeem";
        ddd.noButtonText.text = "Gift";

        // setup the button callbacks
        ddd.yesButton.GetComponent<UIButtonMessage>().functionName = "RedeemGiftCode";
        ddd.noButton.GetComponent<UIButtonMessage>().functionName = "GetGiftCode";

        // set the dialog text
        ddd.textLabel.text = Language.Get("GIFT_INSTRUCTIONS");

        // Animate the dialog sliding in.
        dropDownDialog.GetComponent<Animation>().Play("MoreGames_in");
    }

    // let the player select a category.
    public void GetGiftCode()
    {
        DropDownDialog.PopupClosed -= DismissGiftDialog;
        dropDownDialog.SetActiveRecursively(false);

        // this is to ensure we have something to delete
        currentCategory = 0;

        // recover our buttons to what's in the prefs
        ClickedCategory(4);

        // open the page where gift codes are handed out
        Application.OpenURL("https://gamepage.example/gifts");
    }

    // If the user closes the dialog, just assume they didn't want Facebook
    private void DismissGiftDialog( object sender, System.EventArgs e )
    {
        CancelGiftDialog();
    }

    public void CancelGiftDialog()
    {
        DropDownDialog.PopupClosed -= DismissGiftDialog;
        // This early return also stops recursion. ClickedCategory and ActivateCategory both call
        // back into this method, and by then the dialog is inactive.
        if (dropDownDialog.active == false)
            return;

        dropDownDialog.SetActiveRecursively(false);

        // this is to ensure we have something to delete
        currentCategory = 0;

        // recover our buttons to what's in the prefs
        ClickedCategory(4);
    }

    // gift code button was clicked.
    public void RedeemGiftCode()
    {
        // disable the dialog
        DropDownDialog ddd = dropDownDialog.GetComponent<DropDownDialog>();

        ddd.yesButton.SetActiveRecursively(false);
        ddd.noButton.SetActiveRecursively(false);
        // Clearing the callbacks stops the hidden buttons from firing a stale action while the
        // code is entered.
        ddd.yesButton.GetComponent<UIButtonMessage>().functionName = string.Empty;
        ddd.noButton.GetComponent<UIButtonMessage>().functionName = string.Empty;
        ddd.textLabel.text = Language.Get("GIFT_CODE");

        DropDownDialog.PopupClosed -= DismissGiftDialog;

        giftManager.DisplayInput("ECGC2012KGZN");

    }

    private void OnGiftReceived( string giftCode, string itemID, int amount )
    {
        // disable the dialog
        dropDownDialog.SetActiveRecursively(false);
        DropDownDialog.PopupClosed -= DismissGiftDialog;
        
        // Passing true records the code as used right away, before the award is tried. A code
        // whose item name then fails to match still counts as redeemed.
        if( CheckGiftCodeUsed(giftCode,true) )
        {
            // this is to ensure we have something to delete
            currentCategory = 0;

            // recover our buttons to what's in the prefs
            ClickedCategory(4);

            messagePopup.Display( Language.Get("GIFT_ALREADY_REDEEMED"), 8.0f );

            return;
        }
        
        string msg = string.Empty;
        
        // Gift code server handles some tricky/future parsing
        if( GrantAwardToPlayer(itemID,amount) )
        {
            var dict = new System.Collections.Generic.Dictionary<string, string>();
            dict.Add( "Item Name", itemID );
            dict.Add( "Item Amount", amount.ToString() );
            FlurryManager.ReportEvent("Received Gift",dict);

            // The plural format takes the item as {0} and the amount as {1}. The singular format
            // takes only the item.
            if( amount > 1 )
            {
                msg = string.Format(Language.Get("GIFT_ITEMS_GIFTED"),itemID,amount);
            }
            else
            {
                msg = string.Format(Language.Get("GIFT_ITEM_GIFTED"),itemID);
            }
        }
        else
        {
            // This happens if the response indicated success but the name was invalid
            msg = Language.Get("GIFT_INVALID");
            FlurryManager.ReportEvent("Invalid Gift Attempt");
        }

        // this is to ensure we have something to delete
        currentCategory = 0;

        // recover our buttons to what's in the prefs
        ClickedCategory(4);

        messagePopup.Display( msg, 8.0f );
    }

    private void OnGiftFailed( string giftCode, bool alreadyRedeemed )
    {
        // disable the dialog
        dropDownDialog.SetActiveRecursively(false);

        // remove our dialog events
        DropDownDialog.PopupClosed -= DismissGiftDialog;


        // this is to ensure we have something to delete
        currentCategory = 0;

        // recover our buttons to what's in the prefs
        ClickedCategory(4);

        string msg = string.Empty;

        if( alreadyRedeemed == true )
        {
            msg = Language.Get("GIFT_ALREADY_REDEEMED");
        }
        else
        {
            msg = Language.Get("GIFT_INVALID");
        }

        FlurryManager.ReportEvent("Invalid Gift Attempt");


        messagePopup.Display(msg,8.0f);
    }

    private bool CheckGiftCodeUsed(string giftCode,bool bAddToUsed)
    {
        string redeemedCodes = PlayerPrefsX.GetString("RedeemCodes",".",true);

        // Stored codes are upper-case and dot-separated, for example ".ABC.XYZ.". Wrapping the
        // lookup in dots matches whole codes only, so "BC" does not match "ABC". Upper-casing both
        // sides makes the check case-insensitive.
        if( redeemedCodes.Contains("." + giftCode.ToUpper() + ".") )
        {
            return true;
        }

        if( bAddToUsed == true )
        {
            // Appending "CODE." assumes the stored string already ends with a dot. The "." default
            // gives that on the first write.
            string newCode = giftCode.ToUpper() + ".";
            redeemedCodes += newCode;
            PlayerPrefsX.SetString("RedeemCodes",redeemedCodes,true);
        }
        return false;
    }

    private void PrintAllItemNames()
    {
    }

    // Hook for tilemanager to provide the name of a gift
    public string GrantItemAwardToPlayer( TileData.TileType tileType, int amount )
    {
        var itemsCategory = storeInfo.specialTilesCategory;
        
        foreach( StoreInfo.TileItem item in itemsCategory.items )
        {
            if( item.tileType == tileType )
            {
                // With the store open, the grant goes through the normal free-gift path, which
                // updates the in-memory inventory.
                if( IsStoreVisible() == true )
                {                    
                    PurchaseItem(item,true,amount);
                }
                else
                {
                    // Store is not up, so for consistency just increment the prefs
                    int tileIndex = (int)item.tileType;
                    purchasedTiles[tileIndex] += amount;
                    // With the store closed, the prefHelper array is the authoritative copy.
                    // Taking the larger value keeps an older local count from lowering it. For
                    // example, local 5 plus 2 gives 7, and a stored 9 stays 9.
                    prefHelper.storePurchasedTiles[tileIndex] = System.Math.Max(purchasedTiles[tileIndex],prefHelper.storePurchasedTiles[tileIndex]);
                    prefHelper.storeActiveTiles[tileIndex] = true;
                    
                    MainMenuManager.PlayMenuSound( purchaseGoldSound );
                }
                return item.itemName;
            }
        }
        // Returns an empty string when no special tile has this type. Nothing is granted in that
        // case.
        return string.Empty; // This should never happen...
    }
    
    // Lookup the name of a pet for use in gift confirm dialogs
    public string GetPetName( M3Pet.PetType petType )
    {
        StoreInfo.PetCategory petsCategory = storeInfo.petsCategory;
        foreach( StoreInfo.PetItem item in petsCategory.items )
        {
            if( item.petType == petType )
            {
                return item.itemName;
            }
        }
        return string.Empty; // This should never happen...
    }
    
    // Lookup the name of an item for use in gift confirm dialogs
    public string GetItemName( TileData.TileType tileType )
    {
        var itemsCategory = storeInfo.specialTilesCategory;
        foreach( StoreInfo.TileItem item in itemsCategory.items )
        {
            if( item.tileType == tileType )
            {
                return item.itemName;
            }
        }
        return string.Empty; // This should never happen...
    }

    private bool GrantAwardToPlayer(string itemName, int amount)
    {
        StoreInfo.CurrencyCategory goldCategory = storeInfo.goldCategory;
        StoreInfo.CurrencyCategory crystalsCategory = storeInfo.crystalsCategory;      
        StoreInfo.PetCategory petsCategory = storeInfo.petsCategory;    
        var itemsCategory = storeInfo.specialTilesCategory;  
        StoreInfo.BackgroundCategory backgroundTilesCategory = storeInfo.backgroundTilesCategory;

        // Give player the item they requested
        foreach (StoreInfo.CurrencyItem item in goldCategory.items)
        {
            if (itemName.Equals(item.itemName, System.StringComparison.OrdinalIgnoreCase))
            {
                AddCoins(amount);
                MainMenuManager.PlayMenuSound(purchaseGoldSound);                
                return true;
            }
        }
        
        foreach (StoreInfo.CurrencyItem item in crystalsCategory.items)
        {
            if (itemName.Equals(item.itemName, System.StringComparison.OrdinalIgnoreCase))
            {
                MainMenuManager.PlayMenuSound(purchaseCrystalsSound);
                AddCrystals(amount);
                
                return true;
            }
        }
        
        // Pets and background tiles ignore amount; ownership is all or nothing.
        foreach (StoreInfo.PetItem item in petsCategory.items)
        {
            if (itemName.Equals(item.itemName, System.StringComparison.OrdinalIgnoreCase))
            {
                PurchaseItem(item,true);               
                return true;
            }
        }
        
        foreach (StoreInfo.TileItem item in itemsCategory.items)
        {
            if (itemName.Equals(item.itemName, System.StringComparison.OrdinalIgnoreCase))
            {
                PurchaseItem(item,true,amount);
                return true;
            }
        }
        
        foreach (StoreInfo.BackgroundTileItem item in backgroundTilesCategory.items)
        {
            if (itemName.Equals(item.itemName, System.StringComparison.OrdinalIgnoreCase))
            {
                PurchaseItem(item,true);
                return true;                
            }
        }
        
        foreach( StoreInfo.TileItem item in storeInfo.potionsCategory.items )
        {
            if (itemName.Equals(item.itemName, System.StringComparison.OrdinalIgnoreCase))
            {
                PurchaseItem(item,true,amount);
                return true;
            }
        }
        
        return false;
    }

    private bool CheckForNewItemsInPets()
    {
        // We give a free player a few runs
        if( PlayerPrefsX.GetInt("NumPlaySessions",false) < 3 )
        {
            return false;
        }
      
      	// Check if there were any new items, which is indicated by the index
        int index = 0;
        int newestIndex = 0;
        StoreInfo.PetCategory petsCategory = storeInfo.petsCategory;
        // newestIndex is the position of the last item flagged NewItem. For example, flags on
        // items 4 and 7 give 7. The stored index grows, so each newer index is reported once. An
        // index of 0 is never reported, because the stored default is already 0.
        foreach( StoreInfo.PetItem item in petsCategory.items)
        {
      	  if (item.NewItem == true)
      	  {
      	      newestIndex = index;
      	  }
      	  index++;
        }
        
        if( PlayerPrefsX.GetInt("LastNewPetIndex",0,false) < newestIndex )
        {
            PlayerPrefsX.SetInt("LastNewPetIndex",newestIndex,false);
            return true;
        }

		return false;
    }

    private bool CheckForNewItemsInItems()
    {
        // We give a free player a few runs
      if( PlayerPrefsX.GetInt("NumPlaySessions",false) < 3 )
        {
            return false;
        }

      // Check if there were any new items, which is indicated by the index
      int index = 0;
      int newestIndex = 0;
      var itemCategory = storeInfo.specialTilesCategory;
      foreach( StoreInfo.TileItem item in itemCategory.items)
      {
      	  if (item.NewItem == true)
      	  {
      	      newestIndex = index;
      	  }
      	  index++;
      }
        
        if( PlayerPrefsX.GetInt("LastNewItemIndex",0,false) < newestIndex )
        {
            PlayerPrefsX.SetInt("LastNewItemIndex",newestIndex,false);
            return true;
        }

		return false;
    }

    private void ActivateCategory(int nCategory)
    {
        // Setup store according to selection
        string category = Language.Get("CATEGORY_DEFAULT");
        float newXPos = 1000; // Expected to be changed by active category
        float newXGridPos = -250.0f; // Expected to be changed by active category
        int activeSlots = 0;
        // The free-crystals row is shown only on the crystals tab and only outside Nook and retail
        // builds. While it is shown, the gift button is hidden.
        bool isShowingFreeRow = ( nCategory == 2 && !_Globals.isNookBuild && !_Globals.isRetailBuild );
        
        currentCategory = nCategory;
        
        // Re-activate the highlight
        GameObject goHighlight = StoreCategorySlots[currentCategory-1].transform.FindChild( "Highlight" ).gameObject;
        goHighlight.SetActiveRecursively(true);

        // If we are not in the gift category, cancel the dialog input so
        // that it can be reused again if the player revisits it
        CancelGiftDialog();
        
        // Deselect all highlights
        DeselectItems();
      
        // Clear any store popups
        SetDescriptionText( string.Empty, string.Empty);
        messagePopup.SetActive(false);
        
        // Freebie category has a row of "offer items" which allow player to obtain free crystals
        MoreCrystalsGroup.SetActiveRecursively(isShowingFreeRow);
        
        // Gift code is standard across all categories and does not interfere with selections
        LargeDescriptionGroup.SetActiveRecursively(false);
        SmallDescriptionGroup.SetActiveRecursively(true);
        ButtonGift.SetActiveRecursively(!isShowingFreeRow);

        switch (nCategory)
        {
            case 1:
                // Gold slots fill the category
                if( !_Globals.isIAPBuild )
                {
                    newXGridPos = -145.0f;
                }
                else
                {
                    newXGridPos = -65.0f;
                }
                category = Language.Get("CATEGORY_GOLD");
                activeSlots = SetupItemSlotsAsGold();                
                break;

            case 2:
                // Crystal slots like gold
                if( _Globals.isNookBuild || _Globals.isRetailBuild )
                {
                    newXGridPos = -65.0f;
                }
                else 
                {
                    newXGridPos = -145.0f;
                }
                category = Language.Get("CATEGORY_CRYSTALS");
                activeSlots = SetupItemSlotsAsCrystals();                
                break;

            case 3:
                category = Language.Get("CATEGORY_PETS");
                activeSlots = SetupItemSlotsAsPets();
                
                if( CheckForNewItemsInPets() == true)
                {                    
                    // This centres a long list. For example, 10 slots give -128 * 10 * 0.5 + 128 =
                    // -512.
                    newXGridPos = -128.0f * activeSlots * 0.5f + 128.0f;
                    messagePopup.Display(Language.Get("NEW_STORE_ITEMS"),2.0f);
                }
                break;

            case 4:
                category = Language.Get("CATEGORY_ITEMS");
                activeSlots = SetupItemSlotsAsItems();

                if( CheckForNewItemsInItems() == true)
                {                    
                    newXGridPos = -128.0f * activeSlots * 0.5f + 128.0f;
                    messagePopup.Display(Language.Get("NEW_STORE_ITEMS"),2.0f);
                }
                break;

            case 5:
                category = Language.Get("CATEGORY_TILES");
                activeSlots = SetupItemSlotsAsBackgroundTiles();
                break;

            case 6:
                category = Language.Get("CATEGORY_POTIONS");
                activeSlots = SetupItemSlotsAsPotions();
                break;
        }

        if( activeSlots > 0 )
        {
            var dict = new System.Collections.Generic.Dictionary<string, string>();
            dict.Add( "Category Name", category );
            FlurryManager.ReportEvent("Store category visited",dict);
        }

        CategoryLabel.GetComponent<UILabel>().text = category;

        // Show the default description until an item is selected
        SetDescriptionText( string.Empty,Language.Get("ITEM_DEFAULT"));

        // The grid jumps to newXPos, then SpringPosition eases it toward newXGridPos.
        Vector3 newPos = GridObject.transform.position;
        newPos.x = newXPos;
        GridObject.transform.position = newPos;
        
        ItemSlots[0].GetComponent<UIDragObject>().ForceRefresh();
        GridObject.GetComponent<SpringPosition>().enabled = true;
        
        Vector3 target = GridObject.GetComponent<SpringPosition>().target;
        target.x = newXGridPos;
        GridObject.GetComponent<SpringPosition>().target = target;
        
        // Track if we've visited all tabs for our quest
        if( storeVisitAwared == false )
        {
            // Index is nCategory - 1. The achievement is awarded once, when all six flags are
            // true. The flags are not persisted, so the visits must happen in one session.
            trackCategoryVisits[nCategory-1] = true;
            int i;
            for( i = 0; i < numCategories; i++ )
            {
                if( trackCategoryVisits[i] == false )
                {
                    break;
                }
            }
            if( i == numCategories )
            {
                // We have visited all store categories
                M3QuestTracker.AwardAchievement( M3QuestTracker.achievements.FindTheStore);
                storeVisitAwared = true;
            }
        }

        // We need to actually click through the store in-game store
        if (startTapjoySupport && !tapjoyStoreAward)
        {
            // Reported at most once per lifetime of this component. The flag is not saved.
            tapjoy.ActionCompleted("VisitStore");
            tapjoyStoreAward = true;
        }
    }

    private void SnapDisplayCategories()
    {
        Vector3 newpos = CategoryGridObject.transform.position;
        newpos.x = 1000;
        CategoryGridObject.transform.position = newpos;
        
        StoreCategorySlots[0].GetComponent<UIDragObject>().ForceRefresh();
        CategoryGridObject.GetComponent<SpringPosition>().enabled = true;
    }

    // Initialize the store entryway
    public bool IsStoreVisible()
    {
        return this.GetComponent<StateMachine>().currentState == MainMenuManager.STORE_WINDOW;
    }
    
    public void StoreButtonPressed()
    {
        // Ignored while a level is loading.
        if (Application.isLoadingLevel == true)
            return;
        
      // New save game, so actually ask if they want to forfeit the current level
      if( !IsStoreVisible() && prefHelper.saveExists)
      {
          // ignore it if the popup is open
          if (goPopupWindow.active == true)
            return;

          goMenuMgr.HideAllSubMenus(true);
          goMenuMgr.PromptResetGame();
          return;
      }
        
        CancelGiftDialog();
        
        goMenuMgr.HideAllSubMenus( this.GetComponent<StateMachine>().currentState == MainMenuManager.MAINMENU_WINDOW );        
        messagePopup.SetActive(false);
        dropDownDialog.SetActiveRecursively(false);

        if( !IsStoreVisible() )
        {
            LoadPlayerInventory();
            // Opening the store clears saveExists, so the reset prompt is not shown again.
            prefHelper.saveExists = false;
            
            FlurryManager.ReportTimedEvent("Store Visited");

            this.GetComponent<StateMachine>().SetState(MainMenuManager.STORE_WINDOW);
            this.GetComponent<Animation>().Play("Store_in");
            goQuestRoot.GetComponent<QuestManager>().Show(false);

            QueryBannerAds(1);

            DeactivateAllCategories();
            SnapDisplayCategories();
            // The store always opens on category 4.
            ActivateCategory(4);  // Force activated category 4 which is the item category
        }
        else
        {
            // Save before closing. SavePlayerInventory returns early unless the store state is
            // active, and CloseStorePanelPressed switches the state to the main menu.
            SavePlayerInventory();
            CloseStorePanelPressed();
            goMenuMgr.AnimateMainButtons(true);
            goQuestRoot.SetActiveRecursively(false);
            
            if (startTapjoySupport)
            {
                tapjoy.HideAllAds();
                QueryBannerAds(2);
            }
        }
    }


    // *** SECTION: non-uGUI interface control
    // Update function for banner ads
    void QueryBannerAds(int nType)
    {
        if (startTapjoySupport == false)
            return;

        // At most one Tapjoy query per 2 seconds of real time. The timestamp starts at 0, so calls
        // in the first 2 seconds after app start are dropped. Throttled calls do not update the
        // timestamp.
        if ((Time.realtimeSinceStartup - timeSinceTapjoyUpdate) < 2.0f) // Limit our UI load
            return;

        if (tapjoy.IsEnabled() == false)
            return;

        TapjoyAndroid.getTapPoints();
        timeSinceTapjoyUpdate = Time.realtimeSinceStartup;

        switch( nType )
        {
            case 1: // Show banner based on tap points
                tapjoy.ShowBannerAds(0,0);
                break;
            
            case 2:// Show links to other games or bottom ad based on tapjoy setting
                TapjoyAndroid.getDisplayAd();
                break;
        }


    }


    // *** uGUI routines
    public void MoreGoldPressed()
    {
        ClickedCategory(1);
    }

    public void MoreCrystalsPressed()
    {
        ClickedCategory(2);
    }

    /// <summary>
    /// Both the small and the large description groups get the same text.
    /// </summary>
    private void SetDescriptionText( string title, string description )
    {
        GameObject goTitle;
        GameObject goDesc;

        // Small group
        goTitle = SmallDescriptionGroup.transform.FindChild("Title").gameObject;
        goTitle.GetComponent<UILabel>().text = title;
        
        goDesc = SmallDescriptionGroup.transform.FindChild("Text").gameObject;
        goDesc.GetComponent<UILabel>().text = description;
        
        // Large group
        goTitle = LargeDescriptionGroup.transform.FindChild("Title").gameObject;
        goTitle.GetComponent<UILabel>().text = title;
        
        goDesc = LargeDescriptionGroup.transform.FindChild("Text").gameObject;
        goDesc.GetComponent<UILabel>().text = description;
    }

    private bool CanPurchaseItem( StoreInfo.NonCurrencyItem item )
    {
        if( item.costUnit == StoreInfo.CurrencyType.Crystals )
        {
            // Equality is allowed: cost 50 with a balance of 50 can be bought.
            return ( item.cost <= currCrystals );
        }

        return ( item.cost <= currCoins );

    }

    private void RequestPurchaseCurrencyItem( StoreInfo.CurrencyItem item )
    {
        // "kindle" items swap one currency for the other instead of charging money. costDollars is
        // the amount of the paying currency. For example, a Crystals-type item with costDollars 10
        // and quantity 100 turns 10 crystals into 100 gold.
        if( item.otherInAppID.Equals("kindle"))
        {
            bool bSavePrefs = false;
            // treat it like a non-IAP store
            if( item.currencyType == StoreInfo.CurrencyType.Crystals )
            {
                // decrement the crystals, increment the gold
                if( item.costDollars <= currCrystals )
                {
                    currCrystals -= item.costDollars; 
                    currCoins += item.quantity;
                    MainMenuManager.PlayMenuSound( purchaseGoldSound );
                    bSavePrefs = true;                    
                }
                else
                {                    
                    DisplayInsufficientFunds(StoreInfo.CurrencyType.Crystals);
                }
            }
            else
            {
                // decrement the gold, increment the crystals
                if( item.costDollars <= currCoins )
                {
                    currCoins -= item.costDollars; 
                    currCrystals += item.quantity;
                    MainMenuManager.PlayMenuSound( purchaseCrystalsSound );
                    bSavePrefs = true;
                }
                else
                {
                    DisplayInsufficientFunds(StoreInfo.CurrencyType.Gold);
                }
            }
            UpdateGoldCrystalDisplay();

            if (bSavePrefs == true)
            {
                SavePlayerInventory();
                prefHelper.WritePrefs();
            }
        }
        else if( ( item.costDollars == 0 ) || //If this item cost 0 Dollars, its an item that use the tapjoy SDK.
                item.otherInAppID.Equals( "tapjoy" ) )
        {            
            if (startTapjoySupport)
            {
                tapjoy.ShowFullPageAdOrOfferWall();
            }
        }
        else
        {
            // enableInAppPurchase stays false until a billing or SDK callback sets it. It is never
            // set on Nook builds or on builds that are neither Google nor Kindle.
            if( enableInAppPurchase == false)
            {
                messagePopup.Display( Language.Get("ERROR_INTERNET"), 8f );
                return;
            }
            HandleIAP( item.androidInAppID );
        }
    }

    /// <summary>
    /// Writes both totals to prefHelper, then animates the labels over 1.5 seconds.
    /// </summary>
    void UpdateGoldCrystalDisplay()
    {
        // Save coin amount to prefs the way we always do
        prefHelper.storeGold = currCoins;
        prefHelper.storeCrystals = currCrystals;

        if( goldLabel )
        {
            goldLabel.GetComponent<UpdateCurrency>().SetCountTo(currCoins, 1.5f);
        }
        if( crystalsLabel )
        {
            crystalsLabel.GetComponent<UpdateCurrency>().SetCountTo(currCrystals, 1.5f);
        }

        
    }

    private void SetEnableInAppPurchases(bool bEnabled)
    {
        enableInAppPurchase = bEnabled;

        Debug.Log("SetEnableInAppPurchases = " + bEnabled);
    }

    // Invoked when a purchase succeeds
    void purchaseIAPSucceededEvent(string productId)
    {
        var dict = new System.Collections.Generic.Dictionary<string, string>();

        // Product IDs match case-insensitively, gold first, then crystals. An unknown ID credits
        // nothing. The only write goes to prefHelper through AddCoins or AddCrystals.
        foreach (StoreInfo.CurrencyItem item in storeInfo.goldCategory.items)
        {
            if (productId.Equals(item.androidInAppID, System.StringComparison.OrdinalIgnoreCase))
            {
                AddCoins(item.quantity);
                MainMenuManager.PlayMenuSound(purchaseGoldSound);
                
                dict.Add( "Item Name", item.itemName );
                dict.Add( "USD Cost", item.costDollars.ToString() );
                FlurryManager.ReportEvent("Purchased Currency",dict);
                
                return;
            }
        }
        
        foreach (StoreInfo.CurrencyItem item in storeInfo.crystalsCategory.items)
        {
            if (productId.Equals(item.androidInAppID, System.StringComparison.OrdinalIgnoreCase))
            {
                MainMenuManager.PlayMenuSound(purchaseCrystalsSound);
                AddCrystals(item.quantity);
                
                dict.Add( "Item Name", item.itemName );
                dict.Add( "USD Cost", item.costDollars.ToString() );
                FlurryManager.ReportEvent("Purchased Currency",dict);
                
                return;
            }
        }
        
        return;
    }


    public void ItemPurchase(int nItemIndex)
    {      
        messagePopup.SetActive(false);       
        StoreSlotHelper slotHelper = ItemSlots[nItemIndex].GetComponent<StoreSlotHelper>();
        int invalidSelection = 0;

        // Start the in-game store
        switch (currentCategory)
        {
            case 1:
                // Note: Gold cannot be paid with gold
                if( _Globals.isIAPBuild )
                {
                    RequestPurchaseCurrencyItem( storeInfo.goldCategory.items[nItemIndex]);
                }
                else
                {
                    RequestPurchaseCurrencyItem( storeInfo.kindleGoldCategory.items[nItemIndex]);
                }
                break;
                
            case 2:
                // Note: Crystals cannot be paid with crystals
                if( _Globals.isIAPBuild )
                {
                    RequestPurchaseCurrencyItem( storeInfo.crystalsCategory.items[nItemIndex]);
                }
                else
                {
                    RequestPurchaseCurrencyItem( storeInfo.kindleCrystalsCategory.items[nItemIndex]);
                }

                break;
                
            case 3:
                StoreInfo.PetItem petItem = storeInfo.petsCategory.items[nItemIndex];
                if( CanPurchaseItem(petItem) )
                {
                    PurchaseItem(petItem);                    
                    
                    slotHelper.AssignCanActivate();
                    slotHelper.AssignCanPurchase( null, false );
                    // ItemActivated toggles. A pet that was just bought was not the active pet, so
                    // it becomes active, and any previously active pet slot is cleared.
                    ItemActivated(nItemIndex);
                }
                else
                {
                    // Redirect player to the proper store category to make the
                    // purchase based on what they own
                    invalidSelection = ( petItem.costUnit == StoreInfo.CurrencyType.Gold ) ? 1 : 2 ;
                }
                break;
                
            case 4:
                StoreInfo.TileItem tileItem = storeInfo.specialTilesCategory.items[nItemIndex];
                if( CanPurchaseItem( tileItem ) )
                {
                    PurchaseItem(tileItem);
                    
                    slotHelper.AssignOwnCount( GetItemPurchased(tileItem) );
                    slotHelper.RemoveNewTag();
                    
                    // ItemActivated toggles the active state. It is only called when the tile is
                    // inactive, so buying more of an already active tile does not switch it off.
                    if( GetItemActiveStatus( tileItem ) == false )
                    {
                        slotHelper.AssignCanActivate();
                        ItemActivated(nItemIndex);
                    }
                }
                else
                {
                    invalidSelection = ( tileItem.costUnit == StoreInfo.CurrencyType.Gold ) ? 1 : 2 ;
                }
                break;
                
            case 5:
                StoreInfo.BackgroundTileItem backgroundItem = storeInfo.backgroundTilesCategory.items[nItemIndex];
                if( CanPurchaseItem( backgroundItem ) )
                {
                    PurchaseItem(backgroundItem);
                    
                    slotHelper.AssignCanActivate();
                    slotHelper.AssignCanPurchase( null, false );
                    ItemActivated(nItemIndex);
                }
                else
                {
                    invalidSelection = ( backgroundItem.costUnit == StoreInfo.CurrencyType.Gold ) ? 1 : 2 ;
                }
                break;
                
            case 6:
                StoreInfo.TileItem potionItem = storeInfo.potionsCategory.items[nItemIndex];
                if( CanPurchaseItem( potionItem ) )
                {
                    PurchaseItem(potionItem,false,0);

                    slotHelper.AssignActive( true, GetItemActiveStatus( potionItem ) );
                    slotHelper.AssignCanPurchase(null,false);
                    // Auto-activate only when the potion is inactive and either fewer than 6 basic
                    // potions are active or the potion is not basic. Tile types after BottleYellow
                    // are outside the limit, so this relies on the TileData.TileType enum order.
                    if( !GetItemActiveStatus( potionItem ) && ( GetNumActivePotions() < 6 || potionItem.tileType > TileData.TileType.BottleYellow ) )
                    {
                        ItemActivated( nItemIndex );
                    }
                }
                else
                {
                    invalidSelection = ( potionItem.costUnit == StoreInfo.CurrencyType.Gold ) ? 1 : 2 ;
                }
                break;
        }
        
        // If the user did not have sufficient currency, then show a message and redirect them
        // To the store category where they may purchase the item
        // Show notification of insufficient funds
        if( invalidSelection > 0 )
        {
            ClickedCategory(invalidSelection);
            // This must come after ClickedCategory. ActivateCategory hides messagePopup, so a
            // message shown earlier would be cleared at once.
            DisplayInsufficientFunds( ( invalidSelection == 1 ) ? StoreInfo.CurrencyType.Gold : StoreInfo.CurrencyType.Crystals);
        }
        
        // Update store currency displays
        if( goldLabel )
        {
            goldLabel.GetComponent<UpdateCurrency>().SetCountTo(currCoins, 1.5f);
        }
        if( crystalsLabel )
        {
            crystalsLabel.GetComponent<UpdateCurrency>().SetCountTo(currCrystals, 1.5f);
        }
    }


    void DisplayInsufficientFunds( StoreInfo.CurrencyType currencyType )
    {
        string msg_gold = Language.Get("NOT_ENOUGH_GOLD");
        string msg_crystals = Language.Get("NOT_ENOUGH_CRYSTALS");
        
        messagePopup.Display(currencyType == StoreInfo.CurrencyType.Gold ? msg_gold : msg_crystals,4.0f );
    }

    public void ItemSelected(GameObject item)
    {
        messagePopup.SetActive(false);
        
        // Extract the data from that item id we deal with in the data structure
        StoreSlotHelper slotHelper = item.GetComponent<StoreSlotHelper>();
        string itemTitle = slotHelper.title;
        
        // Save off metrics
        var dict = new System.Collections.Generic.Dictionary<string, string>();
        dict.Add( "Item Name", itemTitle );
        FlurryManager.ReportEvent("Item selected",dict);

        // Set the data to display on the description
        SetDescriptionText( itemTitle, slotHelper.description);            
        DeselectItems();
    }

    public void ItemActivated(int nItemIndex)
    {
        messagePopup.SetActive(false);
        
        StoreSlotHelper slotHelper = ItemSlots[nItemIndex].GetComponent<StoreSlotHelper>();
        bool wasActive = false;

        switch( currentCategory )
        {
            case 1: // FALLTHRU
            case 2: // Note: Gold and Crystals are not interactive
                break;

            case 3: // Pets
                StoreInfo.PetItem petItem = storeInfo.petsCategory.items[nItemIndex];
                // Clicks on pets that are not owned are ignored.
                if( GetItemPurchased(petItem) == false )
                    break;
                wasActive = GetItemActiveStatus( petItem );

                // We only have one pet type available at a time, so de-select existing pet if there is one
                if( activePet >= 0 )
                {
                    ItemSlots[activePet].GetComponent<StoreSlotHelper>().AssignActive(true,false);
                }
                
                // Toggle the selection
                SetItemActiveStatus( petItem, !wasActive );
                
                // Update the state
                slotHelper.AssignActive(true,!wasActive);                   
                break;

            case 4: // Items
                StoreInfo.TileItem tileItem = storeInfo.specialTilesCategory.items[nItemIndex];
                // Clicks on tiles with a count of 0 are ignored.
                if( GetItemPurchased(tileItem) == 0)
                    break;

                wasActive = GetItemActiveStatus( tileItem );
                SetItemActiveStatus( tileItem, !wasActive );
                slotHelper.AssignActive(true,!wasActive);
                break;

            case 5: // Tiles
                StoreInfo.BackgroundTileItem backgroundItem = storeInfo.backgroundTilesCategory.items[nItemIndex];
                if( GetItemPurchased(backgroundItem) == false )
                    break;
                wasActive = GetItemActiveStatus( backgroundItem );

                // We only have one background type available at a time, so de-select existing item if there is one
                if( activeBackgroundTile >= 0 )
                {
                    ItemSlots[activeBackgroundTile].GetComponent<StoreSlotHelper>().AssignActive(true,false);
                }
                // Toggle the selection
                SetItemActiveStatus( backgroundItem, !wasActive );
                
                // Update the state
                slotHelper.AssignActive(true,!wasActive);                   
                break;

            case 6: // Potions
                StoreInfo.TileItem potionItem = storeInfo.potionsCategory.items[nItemIndex];
                if( GetItemPurchased(potionItem) == 0)
                    break;

                wasActive = GetItemActiveStatus( potionItem );

				//Only 6 basic potions may be active at once
				if( GetNumActivePotions() >= 6 && !wasActive && potionItem.tileType <= TileData.TileType.BottleYellow )
				{
					messagePopup.Display("You can only have 6 potions active at one time",6f);
					break;
				}
				
                SetItemActiveStatus( potionItem, !wasActive );
                slotHelper.AssignActive(true,!wasActive);
                break;

        }

        System.Collections.Generic.Dictionary<string, string> dict = new System.Collections.Generic.Dictionary<string, string>();
        dict.Add( "Item Name", slotHelper.title );
        FlurryManager.ReportEvent(wasActive?"Item Deactivated ":"Item Activated ",dict);
    }

    private void CloseStorePanelPressed()
    {
        FlurryManager.EndTimedEvent("Store Visited");
        
        //we just disable not destroy
        SmallDescriptionGroupText.active = false;
        LargeDescriptionGroupText.active = false;

        this.GetComponent<StateMachine>().SetState(MainMenuManager.MAINMENU_WINDOW);
        this.GetComponent<Animation>().Play("Store_out");
     
        if (startTapjoySupport)
        {
            tapjoy.HideAllAds(); 
        }
    }


    private void ClickedCategoryObject(GameObject sender)
    {
        // Each category button's GameObject name must be a plain integer from 1 to 6. int.Parse
        // throws on any other name.
        ClickedCategory(int.Parse(sender.name));
    }

    private void ClickedCategory( int nCategory )
    {
        // If this click came from the input dialog, then cancel so the click can continue
        CancelGiftDialog();
        
        // A repeat click on the active category is ignored. Callers that need a forced refresh set
        // currentCategory to 0 first.
        if( currentCategory == nCategory)
            return;

        // Non-IAP builds hide the gold tab (see DeactivateAllCategories), so a gold request is
        // sent to crystals instead.
        if( _Globals.isIAPBuild == false && nCategory == 1 )
        {
            nCategory = 2;
        }
        
        // Reset to what's active
        DeactivateAllCategories();
        ActivateCategory(nCategory);
    }

    private void LaunchTapjoyOfferWall()
    {
        FlurryManager.ReportEvent("Earn Free Crystals button pressed");

        if (startTapjoySupport)
        {
            tapjoy.ShowOfferwall();
        }
    }

    private void AddCoins( int amount )
    {
        currCoins += amount;
        prefHelper.storeGold = currCoins;
        prefHelper.storeCrystals = currCrystals;
        
        // Update the gui to reflect the new values
        if( goldLabel )
        {
            goldLabel.GetComponent<UpdateCurrency>().SetCountTo( currCoins, 1.5f );
        }
        
    }
    
    private void AddCrystals( int amount )
    {
        currCrystals += amount;
        prefHelper.storeGold = currCoins;
        prefHelper.storeCrystals = currCrystals;
        
        if( crystalsLabel )
        {
            crystalsLabel.GetComponent<UpdateCurrency>().SetCountTo( currCrystals, 1.5f );
        }
        
    }

    void Update()
    {
        // The currency labels are hidden while the store's own Animation is playing.
        bool bEnable = !gameObject.GetComponent<Animation>().isPlaying;
        goldLabel.active = bEnable;
        crystalsLabel.active = bEnable;
    }

   
    public void UpdateCurrencyFromPrefs()
    {
        currCoins = prefHelper.storeGold;
        currCrystals = prefHelper.storeCrystals;        
    }

    void VerifyInventorySlotsAndResize()
    {
        // This function is a carry-over from the old system to verify that no new
        // types were introduced and the user is going to suffer terrible fate
        int sizeTiles = System.Enum.GetNames(typeof(TileData.TileType)).Length;
        int sizeBGTiles = System.Enum.GetNames(typeof(M3BackTile.BackTileType)).Length;
        int sizePets = System.Enum.GetNames(typeof(M3Pet.PetType)).Length;
        int sizeActive = System.Enum.GetNames(typeof(TileData.TileType)).Length;        

        if( prefHelper.storePurchasedTiles != null )
        {
            if( sizeTiles > prefHelper.storePurchasedTiles.Length )
            {
                prefHelper.storePurchasedTiles = ResizeIntArray(prefHelper.storePurchasedTiles,sizeTiles);
                // The grown array is assigned to both prefHelper and this field, so both refer to
                // the same instance.
                purchasedTiles = prefHelper.storePurchasedTiles;
            }
        }

        if( prefHelper.storePurchasedBackgroundTiles != null )
        {
            if( sizeBGTiles > prefHelper.storePurchasedBackgroundTiles.Length )
            {
                prefHelper.storePurchasedBackgroundTiles = ResizeBoolArray(prefHelper.storePurchasedBackgroundTiles,sizeBGTiles);
                purchasedBackgroundTiles = prefHelper.storePurchasedBackgroundTiles;
            }
        }

        if( prefHelper.storePurchasedPets != null )
        {
            if( sizePets > prefHelper.storePurchasedPets.Length )
            {
                prefHelper.storePurchasedPets = ResizeBoolArray(prefHelper.storePurchasedPets,sizePets);
                purchasedPets = prefHelper.storePurchasedPets;
            }
        }

        if( prefHelper.storeActiveTiles != null )
        {
            if( sizeActive > prefHelper.storeActiveTiles.Length )
            {
                prefHelper.storeActiveTiles = ResizeBoolArray(prefHelper.storeActiveTiles,sizeActive);
                activeTiles = prefHelper.storeActiveTiles;
            }
        }
    }


    int[] ResizeIntArray( int[] source, int length )
    {
        // Never shrinks. A shorter target returns the source unchanged, and extra slots stay 0.
        // For example, source length 5 and length 8 copy 5 values and leave entries 5 to 7 at 0.
        if( length <= source.Length )
        {
            // No resize required
            return source;
        }

        // Create copy and fill as much as we can with source
        int[] output = new int[length];
        for( int i = 0; i < source.Length; i++ )
        {
            output[i] = source[i];
        }

        return output;
    }

    bool[] ResizeBoolArray( bool[] source, int length )
    {
        // Same rule as ResizeIntArray. New entries default to false.
        if( length <= source.Length )
        {
            // No resize required
            return source;
        }
        
        // Create copy and fill as much as we can with source
        bool[] output = new bool[length];
        for( int i = 0; i < source.Length; i++ )
        {
            output[i] = source[i];
        }

        return output;
    }


// Store Logic Section
    // Call this whenever loading a game from the main menu activities
    public void LoadPlayerInventory()
    {        
        // Set first so that saves after this load are allowed.
        bHasLoaded = true;

        // Load the prefs back
        currCoins = prefHelper.storeGold;
        currCrystals = prefHelper.storeCrystals;  
        
        purchasedTiles = prefHelper.storePurchasedTiles;
        purchasedBackgroundTiles = prefHelper.storePurchasedBackgroundTiles;
        purchasedPets = prefHelper.storePurchasedPets;
        activeTiles = prefHelper.storeActiveTiles;
        activeBackgroundTile = prefHelper.storeActiveBackgroundTile;
        activePet = prefHelper.storeActivePet;
        
        // Runs after the fields are copied, because it replaces them only when an array has to
        // grow. Null arrays are left as they are.
        VerifyInventorySlotsAndResize();

        // Update the gui to reflect the new values
        if( goldLabel )
        {
            // The value is set immediately on load; purchases animate instead.
            goldLabel.GetComponent<UpdateCurrency>().SetImmediate(currCoins);
        }
        if( crystalsLabel )
        {
            crystalsLabel.GetComponent<UpdateCurrency>().SetImmediate(currCrystals);
        }

    }

    // Call this when entering or deactivating a game to capture what the player has
    public void SavePlayerInventory()
    {
        // Game will not save until it's done a full pass of store checks
        if( !bHasLoaded || !IsStoreVisible() ) // closed, the prefs hold the newer inventory (games, quests)
            return;

        // This runs on every save where the active basic potion count is not exactly 6. It
        // overwrites entries 0 to 8 of activeTiles with a fixed pattern: 1, 3, 5, 6, 7 and 8 on;
        // 0, 2 and 4 off. activeTiles must hold at least 9 entries.
        if (GetNumActivePotions() != 6)//auto equip new potions when not 6 is active.
        {            
			activeTiles[1] = activeTiles[3] = activeTiles[5] = activeTiles[6] = activeTiles[7] = activeTiles[8] = true;
			activeTiles[4] = activeTiles[2] = activeTiles[0] = false;
        }
        prefHelper.storeGold = currCoins;
        prefHelper.storeCrystals = currCrystals;
        
        prefHelper.storePurchasedTiles = purchasedTiles;
        prefHelper.storePurchasedBackgroundTiles = purchasedBackgroundTiles;
        prefHelper.storePurchasedPets = purchasedPets;
        prefHelper.storeActiveTiles = activeTiles;
        prefHelper.storeActiveBackgroundTile = activeBackgroundTile;
        prefHelper.storeActivePet = activePet;
    }

    /// <summary>
    /// No balance check here. Callers test CanPurchaseItem first, or the balance can go negative.
    /// </summary>
    private void SpendCurrency( StoreInfo.NonCurrencyItem item )
    {
        if( item.costUnit == StoreInfo.CurrencyType.Gold )
        {
            currCoins -= item.cost;
        }
        else
        {
            currCrystals -= item.cost;
        }

        prefHelper.storeGold = currCoins;
        prefHelper.storeCrystals = currCrystals;
    }

    private void PurchaseItem( StoreInfo.TileItem item, bool giftForFree=false, int amount=0 )
    {
        // A non-positive amount falls back to the item's own quantity. ItemPurchase passes 0, and
        // a gift of 0 also gives the default quantity.
        if( amount <= 0 )
        {
            amount = item.quantity;
        }
        
        // No bounds check. A tileType value past the end of purchasedTiles throws here.
        purchasedTiles[(int)item.tileType] += amount;

        // Gifts skip charging and analytics, but still play the purchase sound.
        if( giftForFree == false )
        {
            SpendCurrency( item );
        }

        MainMenuManager.PlayMenuSound( purchaseGoldSound );

        if( giftForFree == false )
        {
            ReportItemPurchase(item);
        }
    }

    private void PurchaseItem( StoreInfo.BackgroundTileItem item, bool giftForFree=false  )
    {
        purchasedBackgroundTiles[(int)item.backgroundTileType] = true;
        
        if( giftForFree == false )
        {
            SpendCurrency( item );
        }
        
        MainMenuManager.PlayMenuSound( purchaseGoldSound );

        if( giftForFree == false )
        {
            ReportItemPurchase(item);
        }
    }

    private void PurchaseItem( StoreInfo.PetItem item, bool giftForFree=false  )
    {
        purchasedPets[(int)item.petType] = true;
        
        if( giftForFree == false )
        {
            SpendCurrency( item );
        }
        
        MainMenuManager.PlayMenuSound( purchaseGoldSound );

        if( giftForFree == false )
        {
            ReportItemPurchase(item);
        }
    }
    
    private void ReportItemPurchase( StoreInfo.NonCurrencyItem item )
    {
        var dict = new System.Collections.Generic.Dictionary<string, string>();
        dict.Add( "Item Name", item.itemName );
        if( item.costUnit == StoreInfo.CurrencyType.Gold )
        {
            dict.Add( "Gold Cost", item.cost.ToString() );
        }
        else
        {
            dict.Add( "Crystal Cost", item.cost.ToString() );
        }
        FlurryManager.ReportEvent("Purchased Item",dict);
    }

    public void SetItemActiveStatus( StoreInfo.TileItem item, bool active )
    {
        activeTiles[(int)item.tileType] = active;
    }
    /// <summary>
    /// Only one background tile can be active. Deactivating stores -1, meaning none.
    /// </summary>
    public void SetItemActiveStatus( StoreInfo.BackgroundTileItem item, bool active )
    {
        // Only one can be active at a time
        if( active )
        {
            activeBackgroundTile = (int)item.backgroundTileType;
        }
        else
        {
            activeBackgroundTile = -1;
        }
    }
    public void SetItemActiveStatus( StoreInfo.PetItem item, bool active )
    {
        // Only one can be active at a time
        if( active )
        {
            activePet = (int)item.petType;
        }
        else
        {
            activePet = -1;
        }
    }

    public int GetItemPurchased( StoreInfo.TileItem item )
    {
        int nIndex = (int)item.tileType;
        // Only the upper bound is checked. A negative enum value would throw.
        if( nIndex >= purchasedTiles.Length )
        {
            Debug.LogError("Invalid index caught in GetItemPurchased: " + nIndex);
            return 0;
        }
        return purchasedTiles[nIndex];
    }
        
    public bool GetItemPurchased( StoreInfo.BackgroundTileItem item )
    {
        int nIndex = (int)item.backgroundTileType;
        if( nIndex >= purchasedBackgroundTiles.Length )
        {
            Debug.LogError("Invalid index caught in GetItemPurchased: " + nIndex);
            return false;
        }
        return purchasedBackgroundTiles[nIndex];
    }

    public bool GetItemPurchased( StoreInfo.PetItem item )
    {
        int nIndex = (int)item.petType;
        if( nIndex >= purchasedPets.Length )
        {
            Debug.LogError("Invalid index caught in GetItemPurchased: " + nIndex);
            return false;
        }
        return purchasedPets[nIndex];
    }

    public bool GetItemActiveStatus( StoreInfo.TileItem item )
    {
        int nIndex = (int)item.tileType;
        if( nIndex >= activeTiles.Length )
        {
            Debug.LogError("Invalid index caught in GetItemPurchased: " + nIndex);
            return false;
        }
        return activeTiles[nIndex];
    }

	public int GetNumActivePotions()
	{
		int activeCount = 0;
		// An empty activeTiles gives 0. A null array, which occurs before the first load, throws
		// here.
		if (activeTiles.Length == 0) return 0;
        
		for(int i = 0; i < storeInfo.potionsCategory.items.Length; i++)
		{
			int index = (int)storeInfo.potionsCategory.items[i].tileType;
			// Only potions whose tile type is at or before BottleYellow are counted. Reordering
			// the enum changes which potions the 6-potion limit applies to.
			if(activeTiles[index] && !(storeInfo.potionsCategory.items[i].tileType > TileData.TileType.BottleYellow))
				activeCount++;
		}
		return activeCount;
	}

    /// <summary>
    /// The active tile is tracked as a single index, not per item.
    /// </summary>
    public bool GetItemActiveStatus( StoreInfo.BackgroundTileItem item )
    {
        return ( activeBackgroundTile == (int)item.backgroundTileType );
        
    }

    public bool GetItemActiveStatus( StoreInfo.PetItem item )
    {
        return (activePet == (int)item.petType);
    }
}
