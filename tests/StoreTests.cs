// The store, purchases, Tapjoy and gift codes, through the scene: the
// store's buttons and slots pressed as a player presses them, the wallet and inventory read back
// from the labels, the prefs and the next game.
using System.Linq;
using UnityEngine;
using Xunit;
using Zenmetor.Localization;
using T = TileData.TileType;

/// <summary>
/// Every test builds its own Game inside a using block and drives it only through host commands
/// ("press", "key", "type") and host.Wait, which moves the game clock forward. Results are read
/// back from visible labels, prefHelper fields and the recorded calls of IABAndroid and
/// TapjoyAndroid. The static state of IABAndroid, TapjoyAndroid and PlayerPrefs lives across tests,
/// so tests clear or reset what they read.
/// </summary>
public class StoreTests
{
    // ---- helpers ----

    /// The text of the active label at this path, or null when it is not shown.
    static string Text(string path)
    {
        // GameObject.Find returns only active objects, so a label that is hidden comes back as
        // null here, not as its last text.
        GameObject go = GameObject.Find(path);
        // Any path passed here must name an object that carries a UILabel, because the component
        // is read without a check.
        return go != null ? go.GetComponent<UILabel>().text : null;
    }

    /// <summary>
    /// Used for tags, checkboxes, locks and buttons whose presence, not text, is what the store
    /// changes; hidden objects count as not shown.
    /// </summary>
    static bool Shown(string path)
    {
        return GameObject.Find(path) != null;
    }

    static string Message(Game g)
    {
        // Null doubles as "no message", which Assert.Null relies on and which Redeem polls on
        // while a gift code is checked.
        return g.scene.messagePopup.gameObject.active ? g.scene.messagePopup.displayText.text : null;
    }

    static void Press(Game g, string name, float wait = 0.5f)
    {
        // The press command goes to the host first; the wait that follows advances the clock so
        // tweens and counters settle before the caller reads the scene.
        g.host.Execute("press " + name);
        g.host.Wait(wait);
    }

    /// Opens the store from the main menu (the wallet counts up while it slides in).
    static void OpenStore(Game g)
    {
        // The 2 seconds cover the slide-in and the count-up, so GoldLabel and CrystalsLabel
        // already show the final wallet when tests read them.
        Press(g, "StoreButton", 2f);
    }

    static void NewChallenge(Game g)
    {
        // The order matters: the first two presses reach the quest screen, and the last one starts
        // play. The 4 second wait lets the board set itself up before tests read match3 or
        // tileTemplates.
        Press(g, "NewGameButton");
        Press(g, "NoButton", 1f);
        Press(g, "NewGameBigButton", 4f);
    }

    /// Gold and crystals in the player's wallet, as earlier games would have left them.
    static void Wallet(Game g, int gold, int crystals)
    {
        // Written straight to prefHelper with no UI, so it must run before OpenStore for the
        // labels to count up to these values.
        g.scene.prefHelper.storeGold = gold;
        g.scene.prefHelper.storeCrystals = crystals;
    }

    // ---- the store ----

    [Fact]
    public void AStarBoughtInTheStoreIsInTheNextGame()
    {
        using (Game g = new Game())
        {
            Wallet(g, 10000, 0);
            OpenStore(g);
            Assert.Equal(Language.Get("CATEGORY_ITEMS"), Text("CategoryLabel"));
            Assert.Equal("10,000", Text("GoldLabel"));
            // the Star is the sixth item: five for 3,000 gold
            Assert.Equal("3,000", Text("PurchaseSlot6/PriceLabel"));
            Assert.Equal("x5", Text("PurchaseSlot6/CountLabel"));
            Assert.Equal("You own: 0", Text("PurchaseSlot6/YouOwnLabel"));
            Assert.True(Shown("PurchaseSlot6/PriceTag_Gold"));

            // Pressing the slot itself, not its BuyButton, only selects it and fills the small
            // description.
            Press(g, "PurchaseSlot6");
            Assert.Equal("Star", Text("SmallDescriptionGroup/Title"));
            Assert.Equal("Tap it and the board makes moves by itself.", Text("SmallDescriptionGroup/Text"));

            Press(g, "PurchaseSlot6/Buttons/BuyButton");
            // The label is read half a second into the count, with the thousands commas stripped
            // so int.Parse accepts it.
            int counting = int.Parse(Text("GoldLabel").Replace(",", ""));
            // Worked numbers: 10,000 minus 3,000 leaves 7,000. A value strictly between the old
            // and new totals shows the label animates instead of jumping.
            Assert.InRange(counting, 7001, 9999);    // the wallet counts down to the new value
            // With the half second from Press, this gives two seconds for the count to reach
            // 7,000.
            g.host.Wait(1.5f);
            Assert.Equal("7,000", Text("GoldLabel"));
            Assert.Equal("You own: 5", Text("PurchaseSlot6/YouOwnLabel"));
            // A bought item goes into use without a separate press on its box.
            Assert.True(Shown("PurchaseSlot6/ActiveBoxChecked"));

            Press(g, "CloseStoreButton");
            NewChallenge(g);
            // The store's choices reach play through the tile templates: owning five Stars in use
            // lets the board generate them, capped at the count owned.
            TileData star = g.scene.tileTemplates[(int)T.Star];
            Assert.True(star.canGenerate);
            Assert.Equal(5, star.limit);

            // kept for the next run
            g.Quit();
            // Quit then Start reloads everything from prefs, so these three values prove the
            // purchase was saved, not just held in memory.
            g.Start();
            Assert.Equal(7000, g.scene.prefHelper.storeGold);
            Assert.Equal(5, g.scene.prefHelper.storePurchasedTiles[(int)T.Star]);
            Assert.True(g.scene.prefHelper.storeActiveTiles[(int)T.Star]);
        }
    }

    [Fact]
    public void EachCategoryShowsItsSlots()
    {
        using (Game g = new Game())
        {
            OpenStore(g);
            // Categories are chosen by their index under StoreCategories; 1 is gold, 2 crystals, 3
            // pets, 5 tiles and 6 potions in what this test reads.
            Press(g, "StoreCategories/1");
            Assert.Equal(Language.Get("CATEGORY_GOLD"), Text("CategoryLabel"));
            Assert.Equal("$ 1", Text("PurchaseSlot1/PriceLabel"));
            // Large counts are shown in short form, 5,000 gold as "x5k".
            Assert.Equal("x5k", Text("PurchaseSlot1/CountLabel"));
            Assert.Equal("Best value!", Text("PurchaseSlot3/BannerLabel"));
            // An inactive fifth slot means the gold page shows fewer slots than the item pages;
            // each category turns off the slots it does not use.
            Assert.False(Shown("PurchaseSlot5"));
            // The gift button belongs to the gold page and the free crystals button to the
            // crystals page; each is hidden on the other.
            Assert.True(Shown("GiftButton"));
            Assert.False(Shown("EarnFreeCrystalsButton"));

            Press(g, "StoreCategories/2");
            Assert.Equal("x10", Text("PurchaseSlot1/CountLabel"));
            Assert.Equal("Free!", Text("PurchaseSlot3/BannerLabel"));
            Assert.True(Shown("EarnFreeCrystalsButton"));
            Assert.False(Shown("GiftButton"));

            // pets: the dragon owned and in use; the others for gold or crystals; one new, one locked
            Press(g, "StoreCategories/3");
            // An owned pet in use shows the checked box and neither a buy button nor a price.
            Assert.True(Shown("PurchaseSlot1/ActiveBoxChecked"));
            Assert.False(Shown("PurchaseSlot1/Buttons/BuyButton"));
            Assert.False(Shown("PurchaseSlot1/PriceLabel"));
            Assert.Equal("8,000", Text("PurchaseSlot2/PriceLabel"));
            Assert.True(Shown("PurchaseSlot2/PriceTag_Gold"));
            // A pet not yet owned has no box at all, so it cannot be put in use before it is
            // bought.
            Assert.False(Shown("PurchaseSlot2/ActiveBox"));
            Assert.Equal("10", Text("PurchaseSlot4/PriceLabel"));
            Assert.True(Shown("PurchaseSlot4/PriceTag_Crystals"));
            Assert.True(Shown("PurchaseSlot8/NewTag"));
            Assert.False(Shown("PurchaseSlot2/NewTag"));
            // Slot 13 is locked in a new game, and the lock hides its buy button.
            Assert.True(Shown("PurchaseSlot13/Lock"));
            Assert.False(Shown("PurchaseSlot13/Buttons/BuyButton"));
            Assert.False(Shown("PurchaseSlot15"));

            Press(g, "StoreCategories/5");
            Assert.Equal(Language.Get("CATEGORY_TILES"), Text("CategoryLabel"));
            Assert.True(Shown("PurchaseSlot1/ActiveBoxChecked"));
            Assert.Equal("5,000", Text("PurchaseSlot2/PriceLabel"));

            // the six potions a player starts with are in use, the others for sale
            Press(g, "StoreCategories/6");
            for (int i = 1; i <= 6; i++)
                Assert.True(Shown("PurchaseSlot" + i + "/ActiveBoxChecked"));
            Assert.Equal("10,000", Text("PurchaseSlot7/PriceLabel"));
            Assert.False(Shown("PurchaseSlot7/ActiveBoxChecked"));

            // the lock goes once the story has reached its level
            Press(g, "CloseStoreButton", 1f);
            // The story level is set while the store is closed, so the reopened store rebuilds its
            // slots and drops the lock at level 24.
            g.scene.prefHelper.saveStoryLevel = 24;
            OpenStore(g);
            Press(g, "StoreCategories/3");
            Assert.False(Shown("PurchaseSlot13/Lock"));
            Assert.True(Shown("PurchaseSlot13/Buttons/BuyButton"));
        }
    }

    [Fact]
    public void NotEnoughMoneyShowsWhyAndOpensTheCategoryThatSellsIt()
    {
        using (Game g = new Game())
        {
            // Worked numbers: the Star costs 3,000 gold against 2,000 held, and the pet in slot 4
            // costs 10 crystals against 5 held, so both purchases fail.
            Wallet(g, 2000, 5);
            OpenStore(g);
            Press(g, "PurchaseSlot6/Buttons/BuyButton");
            Assert.Equal(Language.Get("NOT_ENOUGH_GOLD"), Message(g));
            // A failed purchase both shows the reason and switches to the category that sells the
            // missing currency.
            Assert.Equal(Language.Get("CATEGORY_GOLD"), Text("CategoryLabel"));

            Press(g, "StoreCategories/3");
            Press(g, "PurchaseSlot4/Buttons/BuyButton");
            Assert.Equal(Language.Get("NOT_ENOUGH_CRYSTALS"), Message(g));
            Assert.Equal(Language.Get("CATEGORY_CRYSTALS"), Text("CategoryLabel"));

            // After the wait any count would have finished, so unchanged labels prove nothing was
            // taken.
            g.host.Wait(2f);
            Assert.Equal("2,000", Text("GoldLabel"));
            Assert.Equal("5", Text("CrystalsLabel"));
            Press(g, "CloseStoreButton");
            // Neither the Star nor the Frog is recorded as owned after the refused purchases.
            Assert.Equal(0, g.scene.prefHelper.storePurchasedTiles[(int)T.Star]);
            Assert.False(g.scene.prefHelper.storePurchasedPets[(int)M3Pet.PetType.Frog]);
        }
    }

    [Fact]
    public void OnePetAndOneBackTileAreInUseAndPlayTheNextGame()
    {
        using (Game g = new Game())
        {
            Wallet(g, 30000, 30);
            OpenStore(g);
            Press(g, "StoreCategories/3");
            Press(g, "PurchaseSlot2/Buttons/BuyButton");   // Black Cat
            // Pets are exclusive: buying the Black Cat moves the check off the Dragon in slot 1,
            // which drops back to an unchecked box.
            Assert.True(Shown("PurchaseSlot2/ActiveBoxChecked"));
            Assert.True(Shown("PurchaseSlot1/ActiveBox"));
            Press(g, "PurchaseSlot3/Buttons/BuyButton");   // Mouse
            Assert.True(Shown("PurchaseSlot3/ActiveBoxChecked"));
            Assert.False(Shown("PurchaseSlot2/ActiveBoxChecked"));
            // An owned pet can be put back in use from its box, which again clears every other
            // pet.
            Press(g, "PurchaseSlot2/ActiveBox");
            Assert.True(Shown("PurchaseSlot2/ActiveBoxChecked"));
            Assert.False(Shown("PurchaseSlot3/ActiveBoxChecked"));
            Assert.False(Shown("PurchaseSlot1/ActiveBoxChecked"));

            Press(g, "StoreCategories/5");
            // Back tiles follow the same single-choice rule as pets, starting from the default in
            // slot 1.
            Press(g, "PurchaseSlot3/Buttons/BuyButton");   // Silver Tiles
            Assert.True(Shown("PurchaseSlot3/ActiveBoxChecked"));
            Assert.False(Shown("PurchaseSlot1/ActiveBoxChecked"));
            Press(g, "PurchaseSlot6/Buttons/BuyButton");   // Star Tiles
            Assert.True(Shown("PurchaseSlot6/ActiveBoxChecked"));
            Assert.False(Shown("PurchaseSlot3/ActiveBoxChecked"));
            g.host.Wait(2f);
            // Worked numbers: across the four purchases 23,000 of the 30,000 gold and 20 of the 30
            // crystals were spent.
            Assert.Equal("7,000", Text("GoldLabel"));
            Assert.Equal("10", Text("CrystalsLabel"));

            Press(g, "CloseStoreButton");
            NewChallenge(g);
            // Only the pet and back tile last put in use reach the game, not the ones last bought.
            Assert.Equal(M3Pet.PetType.BlackCat, g.scene.match3.currPet.type);
            Assert.Equal(M3BackTile.BackTileType.Star, g.scene.match3.currBackTile.type);
        }
    }

    [Fact]
    public void SixPotionsAtMostAndTheSpecialItemsInUsePlayTheNextGame()
    {
        using (Game g = new Game())
        {
            Wallet(g, 20000, 35);
            // Clearing Yellow and setting Black before any purchase changes which potions count as
            // in use. Black is in use before it is owned.
            g.scene.prefHelper.storeActiveTiles[(int)T.BottleYellow] = false;
            g.scene.prefHelper.storeActiveTiles[(int)T.BottleBlack] = true;    // in use before it is bought
            OpenStore(g);
            Press(g, "PurchaseSlot1/Buttons/BuyButton");   // Heart, in use once bought
            Assert.True(Shown("PurchaseSlot1/ActiveBoxChecked"));
            // Pressing a checked box takes an owned item out of use.
            Press(g, "PurchaseSlot1/ActiveBoxChecked");
            Assert.True(Shown("PurchaseSlot1/ActiveBox"));

            Press(g, "StoreCategories/6");
            // Buying does not force a potion into use when the six places are full; it stays owned
            // with an unchecked box.
            Press(g, "PurchaseSlot7/Buttons/BuyButton");   // Brown: owned, but six are in use
            Assert.True(Shown("PurchaseSlot7/ActiveBox"));
            Press(g, "PurchaseSlot7/ActiveBox");
            // The refusal text is compared as a literal string here, unlike the other messages,
            // which go through Language.Get.
            Assert.Equal("You can only have 6 potions active at one time", Message(g));
            Assert.False(Shown("PurchaseSlot7/ActiveBoxChecked"));
            // Freeing one place by taking Blue out is what lets Brown go in on the next press.
            Press(g, "PurchaseSlot1/ActiveBoxChecked");    // Blue out
            Press(g, "PurchaseSlot7/ActiveBox");           // Brown in
            Assert.True(Shown("PurchaseSlot7/ActiveBoxChecked"));
            // Gold bottles do not count toward the six, so this one goes into use on purchase even
            // with six potions active.
            Press(g, "PurchaseSlot10/Buttons/BuyButton");  // a gold bottle is not one of the six
            Assert.True(Shown("PurchaseSlot10/ActiveBoxChecked"));
            // A potion already flagged as in use stays checked when bought, instead of being
            // reset.
            Press(g, "PurchaseSlot9/Buttons/BuyButton");   // Black, bought while in use, stays in use
            Assert.True(Shown("PurchaseSlot9/ActiveBoxChecked"));
            Assert.False(Shown("PurchaseSlot9/ActiveBox"));

            Press(g, "CloseStoreButton");
            NewChallenge(g);
            // The potions in use become the game's active customers, so their types show which
            // potions the next game plays with.
            T[] ordered = g.scene.match3.activeCustomers.Select(t => t.type).ToArray();
            Assert.Contains(T.BottleBrown, ordered);
            Assert.Contains(T.BottleBlack, ordered);
            Assert.DoesNotContain(T.BottleBlue, ordered);
            Assert.Equal(6, ordered.Length);
            Assert.True(g.scene.tileTemplates[(int)T.GoldBottleRed].canGenerate);
            // Heart was taken out of use, so it is not generated, yet its limit still follows the
            // five owned.
            Assert.False(g.scene.tileTemplates[(int)T.Heart].canGenerate);
            Assert.Equal(5, g.scene.tileTemplates[(int)T.Heart].limit);
        }
    }

    [Fact]
    public void NewItemsAreAnnouncedOnceAndTaggedUntilBought()
    {
        using (Game g = new Game())
        {
            // The play session count is stored in prefs before the store first opens; the store
            // reads it when deciding whether to announce new items.
            PlayerPrefsX.SetInt("NumPlaySessions", 3);     // three games played
            Wallet(g, 0, 10);
            Press(g, "StoreButton");
            // Only a half-second wait is used, so the announcement is read as the store first
            // appears.
            Assert.Equal(Language.Get("NEW_STORE_ITEMS"), Message(g));   // the items, shown first
            Assert.True(Shown("PurchaseSlot8/NewTag"));
            Press(g, "PurchaseSlot8/Buttons/BuyButton");   // Lightning Bolt
            // Buying the tagged item removes its New tag straight away.
            Assert.False(Shown("PurchaseSlot8/NewTag"));

            Press(g, "StoreCategories/3");
            // Each category with new items announces them on the first visit in a run, and a
            // second visit stays silent.
            Assert.Equal(Language.Get("NEW_STORE_ITEMS"), Message(g));
            Press(g, "StoreCategories/4");
            Assert.Null(Message(g));
            Press(g, "StoreCategories/3");
            Assert.Null(Message(g));
        }
    }

    [Fact]
    public void TheStoreAsksBeforeItDropsASavedGame()
    {
        using (Game g = new Game())
        {
            NewChallenge(g);
            // Escape during a game leaves it with a save, which is the state the store must warn
            // about.
            g.host.Execute("key escape");
            g.host.Wait(1f);
            Assert.True(g.scene.prefHelper.saveExists);

            Press(g, "StoreButton");
            Assert.Equal(Language.Get("GAMERESET_QUESTION"), Text("PopupText"));
            // While the question is open the store stays hidden, so nothing can be bought before
            // the player answers.
            Assert.False(g.scene.store.IsStoreVisible());
            Press(g, "PopupCancelButton", 1f);
            Assert.False(Shown("PopupWindow"));
            Assert.True(g.scene.prefHelper.saveExists);
            Assert.True(Shown("ContinueButton"));

            Press(g, "StoreButton");
            // Confirming drops the save first, then opens the store on its first category, with 2
            // seconds for the slide-in.
            Press(g, "PopupOkButton", 2f);
            Assert.True(g.scene.store.IsStoreVisible());
            Assert.False(g.scene.prefHelper.saveExists);
            Assert.Equal(Language.Get("CATEGORY_ITEMS"), Text("CategoryLabel"));
            Press(g, "CloseStoreButton", 1f);
            Assert.False(g.scene.store.IsStoreVisible());
            // The dropped save is written to prefs, so Continue is still gone after a restart.
            Assert.False(Shown("ContinueButton"));      // the game given up is not offered again
            g.Quit();
            g.Start();
            Assert.False(Shown("ContinueButton"));
        }
    }

    /// The store's copy of the wallet is only newer while the store is open: what a quest takes
    /// (or a game gives) with the store closed stays when the game is left.
    [Fact]
    public void AQuestSkippedWithTheStoreClosedStaysPaidAfterAQuit()
    {
        using (Game g = new Game())
        {
            Wallet(g, 0, 20);
            // Opening and closing first gives the store its own copy of the wallet before the
            // quest is skipped.
            OpenStore(g);
            Press(g, "CloseStoreButton", 1f);
            Press(g, "NewGameButton");
            Press(g, "NoButton", 1f);
            Press(g, "SkipQuestButton");
            // Worked numbers: skipping the quest costs 10 of the 20 crystals and moves the goal on
            // to 2, and both values survive the restart.
            Assert.Equal(10, g.scene.prefHelper.storeCrystals);
            g.Quit();
            g.Start();
            Assert.Equal(10, g.scene.prefHelper.storeCrystals);
            Assert.Equal(2, g.scene.prefHelper.currGoal);
        }
    }

    // ---- purchases ----

    [Fact]
    public void BuyingGoldForMoneyAsksGoogleBillingAndOnlyAPaidPurchaseAddsIt()
    {
        using (Game g = new Game())
        {
            // IABAndroid.Calls is static, so it is cleared here to hold only this test's calls.
            IABAndroid.Calls.Clear();
            OpenStore(g);
            Press(g, "StoreCategories/1");
            Press(g, "PurchaseSlot1/Buttons/BuyButton");
            // A gold slot sends exactly one purchase request with its product id and adds nothing
            // by itself.
            Assert.Equal(new[] { "purchaseProduct(ww_gold_5000)" }, IABAndroid.Calls.ToArray());
            // declined: the store turns its purchases off and says so when the player tries again
            Press(g, "PurchaseSlot1/Buttons/BuyButton");
            Assert.Equal(Language.Get("ERROR_INTERNET"), Message(g));
            Assert.Single(IABAndroid.Calls);
            Assert.Equal("0", Text("GoldLabel"));

            // Credit comes only from success callbacks, keyed by product id. The crystals arrive
            // even though the crystal pack was never requested in this run.
            IABAndroid.SimulatePurchaseSucceeded("ww_gold_5000");
            IABAndroid.SimulatePurchaseSucceeded("ww_crystals_60");
            g.host.Wait(2f);
            Assert.Equal("5,000", Text("GoldLabel"));
            Assert.Equal("60", Text("CrystalsLabel"));
            Press(g, "CloseStoreButton");
            g.Quit();
            g.Start();
            Assert.Equal(5000, g.scene.prefHelper.storeGold);
            Assert.Equal(60, g.scene.prefHelper.storeCrystals);
        }
    }

    // ---- Tapjoy ----

    [Fact]
    public void TapPointsBecomeCrystalsWhenTheStoreOpens()
    {
        using (Game g = new Game())
        {
            TapjoyAndroid.Calls.Clear();
            // TapPoints is static, and the finally block sets it back to 0 so later tests do not
            // start with points.
            TapjoyAndroid.TapPoints = 7;
            try
            {
                // The one second wait runs before the store opens, and opening the store is what
                // triggers the conversion.
                g.host.Wait(1f);
                OpenStore(g);
                Assert.Equal("7", Text("CrystalsLabel"));
                Assert.Equal(0, TapjoyAndroid.TapPoints);
                Assert.Contains("spendTapPoints(7)", TapjoyAndroid.Calls);
                // The converted crystals are already in the prefs while the store is still open,
                // so a crash after this point would not lose them.
                Assert.Equal(7, PlayerPrefsX.GetInt("storeCrystals"));
            }
            finally
            {
                TapjoyAndroid.TapPoints = 0;
            }
        }
    }

    [Fact]
    public void TapjoyShowsBannersOffersAndAdsAndHearsTheStoreVisit()
    {
        using (Game g = new Game())
        {
            try
            {
                // the banner of the main menu, then a full-page ad every tenth start
                PlayerPrefs.SetInt("BannerStartupCycling", 10);
                TapjoyAndroid.Calls.Clear();
                g.Start();
                Assert.Contains("showDisplayAd(264, 319)", TapjoyAndroid.Calls);
                Assert.Contains("showOffers()", TapjoyAndroid.Calls);
                // Worked numbers: at 10 the start shows the offers page as well as the banner and
                // wraps the counter back to 1.
                Assert.Equal(1, PlayerPrefs.GetInt("BannerStartupCycling"));

                TapjoyAndroid.Calls.Clear();
                g.host.Wait(1f);
                OpenStore(g);
                // The exact order is checked: points are read and spent before the banner changes
                // and the store visit is reported.
                Assert.Equal(new[] { "getTapPoints()", "spendTapPoints(0)", "showDisplayAd(0, 0)", "actionComplete(VisitStore)" }, TapjoyAndroid.Calls.ToArray());
                Press(g, "StoreCategories/2");
                Press(g, "EarnFreeCrystalsButton");
                // Without a full-screen ad ready, both the earn button and the Free Crystals slot
                // fall back to the offers page.
                Press(g, "PurchaseSlot3/Buttons/BuyButton");    // Free Crystals
                TapjoyAndroid.FullScreenAdReady = true;
                Press(g, "PurchaseSlot3/Buttons/BuyButton");
                // Skip(4) steps past the four calls made while the store opened, which were not
                // cleared.
                Assert.Equal(new[] { "showOffers()", "showOffers()", "showFullScreenAd()" }, TapjoyAndroid.Calls.Skip(4).ToArray());

                TapjoyAndroid.Calls.Clear();
                Press(g, "CloseStoreButton", 1f);
                // Closing the store reads and spends points again before it asks for the next
                // display ad.
                Assert.Equal(new[] { "hideDisplayAd()", "hideDisplayAd()", "getTapPoints()", "spendTapPoints(0)", "getDisplayAd()" }, TapjoyAndroid.Calls.ToArray());
                OpenStore(g);
                Press(g, "StoreCategories/3");
                // Calls are not cleared before reopening, so this covers the close and the second
                // visit: the visit is reported at most once a run.
                Assert.DoesNotContain("actionComplete(VisitStore)", TapjoyAndroid.Calls);   // once a run
            }
            finally
            {
                // FullScreenAdReady is static, and it is reset here so later tests see no ad
                // ready.
                TapjoyAndroid.FullScreenAdReady = false;
            }
        }
    }

    // ---- gift codes ----

    static void Redeem(Game g, string code)
    {
        Press(g, "GiftButton");
        Press(g, "YesButton");
        g.host.Execute("type " + code);
        // Each round sleeps real time and then advances game time, so a check that answers outside
        // the simulated clock has room to finish. After 100 rounds it returns anyway, and the
        // caller's assertion then sees a null message.
        for (int i = 0; i < 100 && Message(g) == null; i++)
        {
            System.Threading.Thread.Sleep(20);
            g.host.Wait(0.1f);
        }
    }

    [Fact]
    public void RedeemingAGiftCodeGrantsItsItem()
    {
        using (Game g = new Game())
        {
            OpenStore(g);
            Press(g, "GiftButton");
            // The dialog opens on its instructions, with the Yes button labelled Redeem, and only
            // Yes moves on to code entry.
            Assert.Equal(Language.Get("GIFT_INSTRUCTIONS"), Text("GiftDialogText"));
            Assert.Equal("Redeem", Text("GiftDialog/YesButton/YesButtonLabel"));
            Press(g, "YesButton");
            Assert.Equal(Language.Get("GIFT_CODE"), Text("GiftDialogText"));
            g.host.Execute("type witchgold");
            for (int i = 0; i < 100 && Message(g) == null; i++)
            {
                System.Threading.Thread.Sleep(20);
                g.host.Wait(0.1f);
            }
            Assert.Equal("You received a gift: Gold x500!", Message(g));
            // A granted gift closes the dialog and leaves the message, and the wallet counts up to
            // the 500 gold after the wait.
            Assert.False(Shown("GiftDialog"));
            g.host.Wait(2f);
            Assert.Equal("500", Text("GoldLabel"));
        }
    }

    [Fact]
    public void GiftCodesUnknownEmptyOrUsedAreRefusedAndUsedOnesAreRemembered()
    {
        using (Game g = new Game())
        {
            OpenStore(g);
            Redeem(g, "NOPE42");
            Assert.Equal(Language.Get("GIFT_INVALID"), Message(g));
            // An empty code gets the same refusal as an unknown one.
            Redeem(g, "");
            Assert.Equal(Language.Get("GIFT_INVALID"), Message(g));

            Redeem(g, "witch-stars");
            Assert.Equal("You received a gift: Star x3!", Message(g));
            Assert.Equal("You own: 3", Text("PurchaseSlot6/YouOwnLabel"));
            // Unlike a purchase, a gifted item is owned but not put in use; the unchecked box
            // waits for the player.
            Assert.True(Shown("PurchaseSlot6/ActiveBox"));     // owned, for the player to put in use
            // "witch-stars" and "WITCHSTARS" count as the same used code, so case and the hyphen
            // do not make a new code.
            Redeem(g, "WITCHSTARS");
            Assert.Equal(Language.Get("GIFT_ALREADY_REDEEMED"), Message(g));

            Redeem(g, "WitchFrog");
            Assert.Equal("You received a gift: Frog!", Message(g));
            Press(g, "StoreCategories/3");
            // A gifted pet likewise arrives owned with an unchecked box.
            Assert.True(Shown("PurchaseSlot4/ActiveBox"));

            // remembered in the prefs
            Press(g, "CloseStoreButton");
            g.Quit();
            g.Start();
            OpenStore(g);
            Redeem(g, "witchstars");
            Assert.Equal(Language.Get("GIFT_ALREADY_REDEEMED"), Message(g));
            // After the restart the used code is still refused and the Star count stays at 3, so
            // nothing is granted twice.
            Assert.Equal("You own: 3", Text("PurchaseSlot6/YouOwnLabel"));

            // "Gift" opens the page that hands codes out
            Press(g, "GiftButton");
            // The No button records a page opening in Application.OpenedURLs, closes the dialog
            // and leaves the store on its first category.
            Press(g, "NoButton");
            Assert.Contains("https://gamepage.example/gifts", Application.OpenedURLs);
            Assert.False(Shown("GiftDialog"));
            Assert.Equal(Language.Get("CATEGORY_ITEMS"), Text("CategoryLabel"));
        }
    }
}
