// The menu's part of the scene (see Scene.cs): the main menu and the pages it opens (options, help,
// credits, high scores, the new game screens, the story map, the game over page), the store with
// its catalogue, the popups, the quest scrolls and the plug-in helpers.
//
// Buttons a player can press (by name, or by path where names repeat):
//   main menu:    NewGameButton, ContinueButton, OptionsButton, HighScoreButton, StoreButton
//   new game:     YesButton (Story) / NoButton (Challenge), CloseDialogButton (neither; also on the
//                 rating question: YesButton / NoButton), NewGameBigButton (play), BackButton,
//                 SkipQuestButton; on the map: Level1..Level48, PrevPageButton, NextPageButton,
//                 NextLevelButton (Rules / Next), ReplayLevelButton (Story / Replay)
//   options:      SubOptionsButton, HelpButton, CreditsButton, MoreGamesButton, BackButton,
//                 HelpCheckbox, HintsCheckbox, OpenFeintCheckbox, sliders MusicSlider and SFXSlider;
//                 help pages: HelpNextButton, HelpOkButton; credits: SecretCreditsButton;
//                 more games: MoreGame1..MoreGame3, MoreGamesOkButton
//   high scores:  BackButton, OpenFeintButton, SupportButton
//   game over:    BackButton, GameOverSkipQuestButton, GameOverMoreGoldButton,
//                 GameOverMoreCrystalsButton, NextLevelButton, ReplayLevelButton
//   popup:        PopupOkButton, PopupCancelButton
//   store:        CloseStoreButton (or StoreButton again), categories StoreCategories/1..6 (gold,
//                 crystals, pets, items, tiles, potions), PurchaseSlot1..26 (select),
//                 PurchaseSlotN/Buttons/BuyButton, PurchaseSlotN/ActiveBox and ActiveBoxChecked
//                 (activate), EarnFreeCrystalsButton, GiftButton then YesButton (Redeem) / NoButton (Gift)
using UnityEngine;

public partial class Scene
{
    public StoreManager store;
    public StoreInfo storeInfo;
    public MapScreen map;
    public GameOptionsManager options;
    public HighScoreTable highScores;
    public HelpDialog helpDialog;
    public MessagePopup messagePopup;
    public DropDownDialog dropdownDialog;
    public DropDownDialog giftDialog;
    public GiftManager giftManager;
    public TapjoyHelpers tapjoy;
    public MoreGamesInfo moreGames;

    GameObject m_itemSprites;

    void BuildMenu()
    {
        // The root that every menu page below is parented to; BuildMenu hands it to each page
        // builder and stores it on menu, so the pages can later be reached through it.
        GameObject root = Obj("MainMenuSceneRoot", sceneRoot);
        Add<AwakeObject>(root);
        menu.MainMenuSceneRoot = root;
        menu.match3 = match3;
        // the board's root (SceneGame.cs); the in-game menu holds nothing of its own here
        menu.Match3Root = match3Root;
        // The in-game menu root is made empty here; nothing in this file adds children to it.
        menu.InGameMenuRoot = Obj("InGameMenuRoot", sceneRoot);

        // the music plays on the menu's own object, the menu's sounds on a child
        menu.musicSource = Add<AudioSource>(menuObject);
        // Only the music source loops; the sound-effect source on the child keeps the default of
        // playing each clip once.
        menu.musicSource.loop = true;
        menu.sfxSource = Add<AudioSource>(Obj("SfxSource", menuObject));
        menu.musicMainMenu = Sound("music_mainmenu");
        menu.musicInGame = Sound("music_ingame");
        menu.happySound = Sound("happy");

        // The store object is made before the main page because the main page's StoreButton
        // targets it. The StoreManager itself is only added later, in BuildStore, which receives
        // this same object.
        GameObject storeObject = Obj("Store", sceneRoot);
        // The order of these calls matters. BuildMoreGames must run before BuildSubMenus, which
        // reads moreGames.gameObject. BuildHighScores must run before BuildSubMenus for the Back
        // button lookup. BuildMainPage, BuildPopupWindow and the quest root must exist before
        // BuildStore copies menu.goMainButtons, goPopupWindow and goQuestRoot. BuildStore must run
        // before BuildMap and BuildGameOver, which use m_itemSprites and store.
        BuildHelpers();
        BuildQuestRewards();
        BuildMoreGames();
        BuildMainPage(root, storeObject);
        BuildHighScores(root);
        BuildSubMenus(root);
        BuildOptions(root);
        BuildRulesAndCredits(root);
        BuildPopupWindow(root);
        BuildChallengeScreen(root);
        // QuestScroll returns the QuestManager; its gameObject, QuestRoot, is what the menu keeps
        // and what the skip button is parented to.
        menu.goQuestRoot = QuestScroll(Obj("QuestRoot", root), "Quest").gameObject;
        Button("SkipQuestButton", menu.goQuestRoot, menuObject, "SkipQuestPressed", "SKIP_QUEST");
        BuildStore(storeObject);
        BuildMap(root);
        BuildGameOver(root);
    }

    // ---- helpers of the menu's objects ----

    void BuildHelpers()
    {
        // These helpers sit under sceneRoot rather than the menu root, so they stay active
        // whichever menu page is on. The store later takes tapjoy and giftManager from these
        // fields.
        tapjoy = Add<TapjoyHelpers>(Obj("TapjoyHelpers", sceneRoot));
        Add<FlurryManager>(Obj("FlurryManager", sceneRoot));
        giftManager = Add<GiftManager>(Obj("GiftManager", sceneRoot));

        // one message popup for the menu and the store
        GameObject popup = Obj("MessagePopup", sceneRoot);
        // The collider covers the popup's object, presumably so the popup can take presses; the
        // same MessagePopup instance is handed to the menu here and to the store in BuildStore.
        Add<BoxCollider>(popup);
        messagePopup = Add<MessagePopup>(popup);
        messagePopup.displayText = Label("MessageText", popup, "");
        menu.popupMessage = messagePopup;

        // the menu's drop-down (new game, rating); kept out of MainMenuSceneRoot, which the menu
        // turns on as a whole
        dropdownDialog = Dialog("DropdownDialog", sceneRoot);
        menu.goDropdownDialog = dropdownDialog.gameObject;
        // it drops in and out; its close button tells the listeners (DropDownDialog.PopupClosed)
        Slides(dropdownDialog.gameObject, "MoreGames_in", "MoreGames_out");
        // The close button targets the dialog object itself, not menuObject, so OnPopupClosed goes
        // to the DropDownDialog.
        Button("CloseDialogButton", dropdownDialog.gameObject, dropdownDialog.gameObject, "OnPopupClosed");
    }

    /// <summary>
    /// Builds a yes/no dialog whose text label is named after the dialog, e.g. "GiftDialog" gets
    /// "GiftDialogText". The menu's drop-down and the store's gift dialog both come from here.
    /// </summary>
    DropDownDialog Dialog(string name, GameObject parent)
    {
        GameObject go = Obj(name, parent);
        DropDownDialog dialog = Add<DropDownDialog>(go);
        dialog.textLabel = Label(name + "Text", go, "");
        // the scripts set the buttons' target and function when they open the dialog
        dialog.yesButton = Button("YesButton", go, null, "");
        // Each button's label is parented to the button, so it moves and shows with it.
        dialog.yesButtonText = Label("YesButtonLabel", dialog.yesButton, "");
        dialog.noButton = Button("NoButton", go, null, "");
        dialog.noButtonText = Label("NoButtonLabel", dialog.noButton, "");
        return dialog;
    }

    /// The quest tracker is the board's (on Match3); the menu gives it the 33 quests' rewards.
    void BuildQuestRewards()
    {
        questTracker.questSkipCost = 10;
        // The array is sized from the QuestID enum, and each index is cast back to a QuestID. The
        // cast only names real members if the enum is numbered 0 to count-1 without gaps.
        int count = System.Enum.GetValues(typeof(M3QuestTracker.QuestID)).Length;
        questTracker.quests = new M3QuestTracker.QuestInfo[count];
        for (int i = 0; i < count; i++)
        {
            // Quest 0 gives nothing; from quest 1 on, gold grows by 250 and crystals by one every
            // eight quests. For example, i=1 gives 750 gold and 1 crystal, i=7 gives 2250 and 1,
            // and i=8 gives 2500 and 2.
            questTracker.quests[i] = new M3QuestTracker.QuestInfo
            {
                id = (M3QuestTracker.QuestID)i,
                goldReward = i == 0 ? 0 : 500 + 250 * i,
                crystalReward = i == 0 ? 0 : 1 + i / 8
            };
        }
    }

    /// A quest scroll: the current quest and its rewards.
    QuestManager QuestScroll(GameObject go, string name)
    {
        // The shared questTracker is passed in, so the menu's quest scroll and the game over
        // page's scroll read the same quests.
        QuestManager quest = Add<QuestManager>(go);
        quest.questTracker = questTracker;
        // The labels' names start with the given name, so two scrolls can be told apart: "Quest"
        // gives "QuestDescription", and "GameOverQuest" gives "GameOverQuestDescription".
        quest.descriptionLabel = Label(name + "Description", go, "");
        quest.goldRewardLabel = Label(name + "GoldReward", go, "");
        quest.crystalRewardLabel = Label(name + "CrystalReward", go, "");
        return quest;
    }

    /// A label that counts to its value (UpdateCurrency).
    UpdateCurrency Counter(string name, GameObject parent)
    {
        GameObject go = Obj(name, parent);
        // The UILabel is added and set to "0" before UpdateCurrency is added, so the counter
        // starts from a label that already exists and reads zero.
        Add<UILabel>(go).text = "0";
        return Add<UpdateCurrency>(go);
    }

    /// <summary>
    /// Makes a child object with a UISprite showing spriteName. An empty name leaves the sprite to
    /// be set later by the component that owns it.
    /// </summary>
    UISprite Sprite(string name, GameObject parent, string spriteName)
    {
        UISprite sprite = Add<UISprite>(Obj(name, parent));
        sprite.spriteName = spriteName;
        return sprite;
    }

    // ---- main menu pages ----

    void BuildMainPage(GameObject root, GameObject storeObject)
    {
        // the background the map and the store paint
        menu.goStaticStoreBackground = Sprite("StoreBackground", root, "map_bgrd_village").gameObject;
        // Annie and the sign are empty objects that only carry their slide clips.
        menu.goAnnie = Obj("Annie", root);
        menu.goSign = Obj("Sign", root);
        menu.goSubMenuSign = Obj("SubMenuSign", root);
        Add<TapjoyBannerHelper>(Obj("TapjoyBanner", root));

        GameObject buttons = Obj("MainButtons", root);
        menu.goMainButtons = buttons;
        // The button group gets two pairs of clips, a plain pair and a _cont pair; this code does
        // not choose between them.
        Slides(buttons, "main_menu_buttons_in", "main_menu_buttons_out");
        Slides(buttons, "main_menu_buttons_in_cont", "main_menu_buttons_out_cont");
        Slides(menu.goAnnie, "annie_menu_in", "annie_menu_out");
        Slides(menu.goSign, "sign_menu_in", "sign_menu_out");
        // NewGameButton has no text key; its label is stored on the menu, which sets its text
        // instead.
        GameObject newGame = Button("NewGameButton", buttons, menuObject, "NewGamePressed");
        menu.NewGameSmallButtonLabel = Label("NewGameButtonLabel", newGame, "");
        Button("OptionsButton", buttons, menuObject, "OptionsButtonPressed", "OPTIONS");
        Button("HighScoreButton", buttons, menuObject, "HighScoreButtonPressed", "HIGH_SCORES");

        // not among the main buttons, which the menu turns on as a whole: shown only with a save
        menu.goContinueButton = Button("ContinueButton", root, menuObject, "ContinueGame", "CONTINUE");
        // This button and CloseStoreButton both send StoreButtonPressed to the store object, so
        // opening and closing the store go through one handler.
        menu.goStoreBigButton = Button("StoreButton", root, storeObject, "StoreButtonPressed", "STORE");
        menu.goNewGameBigButton = Button("NewGameBigButton", root, menuObject, "NewGameBigButtonPressed", "START_GAME");
        menu.goStoreManager = storeObject;
    }

    void BuildHighScores(GameObject root)
    {
        GameObject page = Obj("HighScore", root);
        Label("HighScoreTitle", page, "", "HIGH_SCORES");
        highScores = Add<HighScoreTable>(page);
        // Ten rows, each with a name label and a score label. They are named 1 to 10, e.g.
        // "HighScoreName1" and "HighScore1" for index 0.
        highScores.names = new UILabel[10];
        highScores.scores = new UILabel[10];
        for (int i = 0; i < 10; i++)
        {
            highScores.names[i] = Label("HighScoreName" + (i + 1), page, "");
            highScores.scores[i] = Label("HighScore" + (i + 1), page, "");
        }
        highScores.lastScore = Label("LastScore", page, "");
        // Ordinary rows are white, and the last entry's name and score use the gold-yellow colour
        // so they stand out.
        highScores.nameColor = new Color32(255, 255, 255, 255);
        highScores.scoreColor = new Color32(255, 255, 255, 255);
        highScores.lastNameColor = new Color32(247, 195, 39, 255);
        highScores.lastScoreColor = new Color32(247, 195, 39, 255);
        // made before the sub-menus' Back buttons, so that "BackButton" finds this one while it shows
        Button("BackButton", page, menuObject, "BackButton2Pressed", "BACK");
        menu.goHighScore = page;
        menu.highScoreTable = highScores;
    }

    void BuildSubMenus(GameObject root)
    {
        // Both button groups are plain objects under the root. Their buttons all send to
        // menuObject, except MoreGamesButton, which calls Show on the MoreGamesInfo object
        // directly.
        GameObject sub = Obj("SubMenuButtons", root);
        Button("SubOptionsButton", sub, menuObject, "SubOptionsButtonPressed", "OPTIONS");
        Button("HelpButton", sub, menuObject, "RulesButtonPressed", "HELP");
        Button("CreditsButton", sub, menuObject, "CreditsButtonPressed", "CREDITS");
        Button("MoreGamesButton", sub, moreGames.gameObject, "Show", "MORE_GAMES");
        Button("BackButton", sub, menuObject, "BackButtonPressed", "BACK");
        menu.goSubMenuButtons = sub;

        // the buttons under the high scores, the new game screens and the game over page
        GameObject sub2 = Obj("SubMenuButtons2", root);
        // This second Back button shares the handler of the first sub-menu's Back,
        // BackButtonPressed, while the high score page's own Back sends BackButton2Pressed.
        Button("BackButton", sub2, menuObject, "BackButtonPressed", "BACK");
        menu.NextLevelButton = LevelButton("NextLevelButton", sub2, "NextLevel", "Next");
        menu.ReplayLevelButton = LevelButton("ReplayLevelButton", sub2, "ReplayLevel", "Replay");
        GameObject openFeint = Button("OpenFeintButton", sub2, menuObject, "ShowSocialDashboard");
        // The image button's target is a sprite on the button itself. No sprite names are set
        // here, so its look is left to whatever assigns them.
        UIImageButton image = Add<UIImageButton>(openFeint);
        image.target = Add<UISprite>(openFeint);
        menu.goOpenFeintButton = openFeint;
        // The button is named SupportButton but is stored as goMoreGamesButton and sends
        // ShowMoreGames.
        menu.goMoreGamesButton = Button("SupportButton", sub2, menuObject, "ShowMoreGames", "SUPPORT");
        menu.goSubMenuButtons2 = sub2;
    }

    /// Next and Replay: the scripts rename them (Rules, Story, Map) through their second child.
    GameObject LevelButton(string name, GameObject parent, string function, string text)
    {
        // The background sprite is made first and the label after it, so the label is the button's
        // child that comes after the background.
        GameObject go = Button(name, parent, menuObject, function);
        UISprite sprite = Sprite(name + "Background", go, "button_blank_up");
        Label(name + "Label", go, text);
        UIImageButton image = Add<UIImageButton>(go);
        image.target = sprite;
        // Normal and hover use the same sprite, so only pressing changes the look, to
        // button_blank_down.
        image.normalSprite = "button_blank_up";
        image.hoverSprite = "button_blank_up";
        image.pressedSprite = "button_blank_down";
        return go;
    }

    void BuildOptions(GameObject root)
    {
        GameObject page = Obj("Options", root);
        options = Add<GameOptionsManager>(page);
        options.prefHelper = prefHelper;
        // The page itself is each control's event receiver, so its GameOptionsManager gets
        // OnClickHelpCB and the other callbacks.
        options.checkboxHelp = Checkbox("HelpCheckbox", page, "OnClickHelpCB", "OPTION_HELP");
        options.checkboxHints = Checkbox("HintsCheckbox", page, "OnClickHintsCB", "OPTION_HINTS");
        // No key is given, so Checkbox makes no label here; the label with the same name is added
        // on the next lines and kept as socialCheckboxLabel.
        options.checkboxOpenFeint = Checkbox("OpenFeintCheckbox", page, "OnClickOpenFeintCB", null);
        options.goOF = options.checkboxOpenFeint.gameObject;
        options.socialCheckboxLabel = Label("OpenFeintCheckboxLabel", options.goOF, "");
        options.sliderMusic = Slider("MusicSlider", page, "OnUpdateMusicCB", "OPTION_MUSIC");
        options.sliderSFX = Slider("SFXSlider", page, "OnUpdateSFXCB", "OPTION_SOUND");
        menu.goOptions = page;
        menu.optionsMgr = options;
    }

    /// <summary>
    /// Gives the checkbox a collider and points its events at the page. The label is only made when
    /// key is not null, so a caller can add its own label instead.
    /// </summary>
    UICheckbox Checkbox(string name, GameObject page, string function, string key)
    {
        GameObject go = Obj(name, page);
        Add<BoxCollider>(go);
        UICheckbox box = Add<UICheckbox>(go);
        box.eventReceiver = page;
        box.functionName = function;
        if (key != null)
            Label(name + "Label", go, "", key);
        return box;
    }

    /// <summary>
    /// Same as Checkbox, but the label is always made.
    /// </summary>
    UISlider Slider(string name, GameObject page, string function, string key)
    {
        GameObject go = Obj(name, page);
        Add<BoxCollider>(go);
        UISlider slider = Add<UISlider>(go);
        slider.eventReceiver = page;
        slider.functionName = function;
        Label(name + "Label", go, "", key);
        return slider;
    }

    void BuildRulesAndCredits(GameObject root)
    {
        // the rules page holds the help dialog's pages
        GameObject rules = Obj("Rules", root);
        menu.goRules = rules;
        menu.goRulesText = Label("RulesText", rules, "", "RULES_TEXT").gameObject;
        GameObject dialog = Obj("HelpDialog", rules);
        // The heading, body text and screenshot are made empty; the three sequences below fill
        // them one page at a time.
        helpDialog = Add<HelpDialog>(dialog);
        Sprite("Heading", dialog, "");
        Label("BodyText", dialog, "");
        Sprite("Screenshot", dialog, "");
        // The three sequences are parallel: index i of each gives the heading sprite, screenshot
        // and text key of help page i. There are six pages, so all three arrays must stay the same
        // length and in the same order.
        helpDialog.headerSequence = new[] { "help_howtoplay", "help_fillingorders", "help_dragonfire", "help_specialitems", "help_hearts", "help_tiles" };
        helpDialog.imageSequence = new[] { "help_shot_howtoplay", "help_shot_fillingorders", "help_shot_dragonfire", "help_shot_specialitems", "help_shot_hearts", "help_shot_tiles" };
        helpDialog.textSequence = new[] { "HELP_HOWTOPLAY", "HELP_FILLINGORDERS", "HELP_DRAGONFIRE", "HELP_SPECIALITEMS", "HELP_FILLINGHEARTS", "HELP_TILES" };
        Button("HelpNextButton", dialog, dialog, "AdvanceHelp", "NEXT");
        // OK closes the pages and goes back to the options page, as the sub-menu's Options button does
        GameObject ok = Button("HelpOkButton", dialog, dialog, "OnOK", "OK");
        // This second UIButtonMessage on the OK button makes one press send two messages: OnOK to
        // the dialog, then SubOptionsButtonPressed to the menu.
        UIButtonMessage toOptions = Add<UIButtonMessage>(ok);
        toOptions.target = menuObject;
        toOptions.functionName = "SubOptionsButtonPressed";

        GameObject credits = Obj("Credits", root);
        Label("CreditsText", credits, "", "CREDITS_TEXT");
        // SecretCreditsButton has no text key; it is a bare button on the credits page.
        Button("SecretCreditsButton", credits, menuObject, "SecretCreditsButton");
        menu.goCredits = credits;
    }

    void BuildPopupWindow(GameObject root)
    {
        GameObject popup = Obj("PopupWindow", root);
        // Unlike MessagePopup under sceneRoot, this popup lives under the menu root; its OK and
        // Cancel go to the menu's PopupOk and PopupClosed.
        menu.popupBodyText = Label("PopupText", popup, "");
        Button("PopupOkButton", popup, menuObject, "PopupOk", "OK");
        Button("PopupCancelButton", popup, menuObject, "PopupClosed", "CANCEL");
        menu.goPopupWindow = popup;
    }

    void BuildChallengeScreen(GameObject root)
    {
        GameObject screen = Obj("ChallengeScreen", root);
        menu.goChallengeModeText = Label("ChallengeModeText", screen, "");
        // The two backgrounds are empty children of the challenge screen; this code puts nothing
        // in them.
        menu.newGameBackground = Obj("NewGameBackground", screen);
        menu.winGameBackground = Obj("WinGameBackground", screen);
        // the clip's event that starts a challenge game when the rules slide out
        ClipEndMessage start = Add<ClipEndMessage>(screen);
        // When storyscreen_out has played to its end on this screen, ClipEndMessage sends
        // CallNewLevel to the menu.
        start.clip = "storyscreen_out";
        start.target = menuObject;
        start.functionName = "CallNewLevel";
        menu.goChallengeScreen = screen;
    }

    void BuildMoreGames()
    {
        GameObject go = Obj("MoreGames", sceneRoot);
        moreGames = Add<MoreGamesInfo>(go);
        moreGames.baseURL = "http://www.games.example/redeem/";
        // Three entries, named MoreGame1 to MoreGame3. Each carries its own collider and a
        // UIButtonMessage aimed at itself, so a press sends OnClickToOpenURL to that entry only.
        moreGames.gamesInfo = new MoreGamesInfoEntry[3];
        for (int i = 0; i < 3; i++)
        {
            string name = "MoreGame" + (i + 1);
            GameObject entryObject = Obj(name, go);
            Add<BoxCollider>(entryObject);
            MoreGamesInfoEntry entry = Add<MoreGamesInfoEntry>(entryObject);
            UIButtonMessage message = Add<UIButtonMessage>(entryObject);
            message.target = entryObject;
            message.functionName = "OnClickToOpenURL";
            entry.webImage = Add<UITexture>(Obj(name + "Image", entryObject));
            // Each entry's texture gets its own new Material, named after the entry, so loading an
            // image into one entry does not change the others.
            entry.webImage.material = new Material { name = name };
            entry.webInfo = Label(name + "Info", entryObject, "");
            moreGames.gamesInfo[i] = entry;
        }
        // OK sends OnOk to the MoreGamesInfo object, the same object that Show is sent to from the
        // sub-menu.
        Button("MoreGamesOkButton", go, go, "OnOk");
        // the page slides in when shown and out again on OK
        Slides(go, "MoreGames_in", "MoreGames_out");
        // The page starts at the OffScreen height until a clip moves it.
        go.transform.localPosition = new Vector3(0, OffScreen, 0);
    }

    // ---- the game over page ----

    void BuildGameOver(GameObject root)
    {
        GameObject page = Obj("GameOver", root);
        menu.goGameOver = page;
        menu.gameOverTopLabel = Label("GameOverTopLabel", page, "");

        // The page has a challenge root and a story root, plus shared totals. The score, gold and
        // crystal counters of each mode live under that mode's root, so showing one root hides the
        // other mode's numbers.
        GameObject challenge = Obj("ChallengeModeGameOverRoot", page);
        menu.gameOverChallengeModeRoot = challenge;
        GameObject goals = Obj("GameOver_Goal_root", challenge);
        menu.gameOverGoals = QuestScroll(goals, "GameOverQuest");
        Button("GameOverSkipQuestButton", goals, menuObject, "GameOverSkipQuestPressed", "SKIP_QUEST");
        Button("GameOverMoreGoldButton", challenge, menuObject, "GameOverMoreGoldPressed", "MORE_GOLD");
        Button("GameOverMoreCrystalsButton", challenge, menuObject, "GameOverMoreCrystalsPressed", "MORE_CRYSTALS");
        menu.gameOverGameScore = Counter("GameScore", challenge);
        menu.gameOverGameGold = Counter("GameGold", challenge);
        menu.gameOverGameCrystals = Counter("GameCrystals", challenge);
        // Each currency has two counters per mode, the plain one and a Fly one, each a separate
        // label with its own UpdateCurrency.
        menu.gameOverGameGoldFly = Counter("GameGoldFly", challenge);
        menu.gameOverGameCrystalsFly = Counter("GameCrystalsFly", challenge);

        GameObject story = Obj("StoryModeGameOverRoot", page);
        menu.gameOverStoryModeRoot = story;
        menu.gameOverLevelNum = Label("GameOverLevelNum", story, "");
        menu.gameOverGameGoldStory = Counter("GameGoldStory", story);
        menu.gameOverGameCrystalsStory = Counter("GameCrystalsStory", story);
        menu.gameOverGameGoldFlyStory = Counter("GameGoldFlyStory", story);
        menu.gameOverGameCrystalsFlyStory = Counter("GameCrystalsFlyStory", story);
        // Three star objects, GameOverStar1 to GameOverStar3, at indices 0 to 2.
        menu.gameOverStars = new GameObject[3];
        for (int i = 0; i < 3; i++)
            menu.gameOverStars[i] = Obj("GameOverStar" + (i + 1), story);

        // The story info page gets three achieved labels and three required labels, plus a
        // NextGoals group with its own header and three next-level labels.
        GameObject info = Obj("StoryInfo", story);
        StoryModeGameOverPage infoPage = Add<StoryModeGameOverPage>(info);
        infoPage.gold = Label("StoryGold", info, "");
        infoPage.crystals = Label("StoryCrystals", info, "");
        infoPage.customers = Label("StoryCustomers", info, "");
        infoPage.goldRequired = Label("StoryGoldRequired", info, "");
        infoPage.crystalsRequired = Label("StoryCrystalsRequired", info, "");
        infoPage.customersRequired = Label("StoryCustomersRequired", info, "");
        GameObject next = Obj("NextGoals", info);
        infoPage.nextGoalsGroup = next;
        infoPage.nextStarHeader = Label("NextStarHeader", next, "");
        infoPage.nextLevelGold = Label("NextGold", next, "");
        infoPage.nextLevelCrystals = Label("NextCrystals", next, "");
        infoPage.nextLevelCustomers = Label("NextCustomers", next, "");
        menu.gameOverStoryInfo = infoPage;

        GameObject awardObject = Obj("StoryModeAward", story);
        StoryModeAward award = Add<StoryModeAward>(awardObject);
        // This needs store, so BuildGameOver must run after BuildStore; called earlier, the award
        // would get null.
        award.storeManager = store;
        award.prefHelper = prefHelper;
        award.awardLabel = Label("AwardLabel", awardObject, "");
        award.awardSprite = Sprite("AwardSprite", awardObject, "");
        menu.gameStoryModeAward = awardObject;

        GameObject totals = Obj("GameoverRoot_left", page);
        // The totals sit under a root shared by both modes, outside the challenge and story roots.
        menu.gameOverTotalGold = Counter("TotalGold", totals);
        menu.gameOverTotalCrystals = Counter("TotalCrystals", totals);
    }

    // ---- the store ----

    void BuildStore(GameObject go)
    {
        // The store also gets a StateMachine and its own slide clips. It starts at the OffScreen
        // height, like the more-games page.
        store = Add<StoreManager>(go);
        Add<StateMachine>(go);
        Slides(go, "Store_in", "Store_out");
        go.transform.localPosition = new Vector3(0, OffScreen, 0);
        // The store is wired to objects made earlier in BuildMenu: the main buttons, the quest
        // root, the popup window, the message popup and the helpers. Each must already exist when
        // this runs.
        store.goMenuMgr = menu;
        store.prefHelper = prefHelper;
        store.goMainButtons = menu.goMainButtons;
        store.goQuestRoot = menu.goQuestRoot;
        store.goPopupWindow = menu.goPopupWindow;
        store.messagePopup = messagePopup;
        store.tapjoy = tapjoy;
        store.giftManager = giftManager;
        store.purchaseGoldSound = Sound("purchase_gold");
        store.purchaseCrystalsSound = Sound("purchase_crystals");

        store.goldLabel = Counter("GoldLabel", go).gameObject;
        store.crystalsLabel = Counter("CrystalsLabel", go).gameObject;
        store.CategoryLabel = Label("CategoryLabel", go, "").gameObject;
        Button("CloseStoreButton", go, go, "StoreButtonPressed");

        // the category tabs: ClickedCategoryObject reads the category from the tab's name
        GameObject categories = Obj("StoreCategories", go);
        // The tabs are laid out by a UIGrid at 128 units a cell. The grid and the slot grid each
        // carry a SpringPosition.
        Add<UIGrid>(categories).cellWidth = 128f;
        Add<SpringPosition>(categories);
        store.CategoryGridObject = categories;
        store.StoreCategorySlots = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            // The tabs are named "1" to "6" from index 0 to 5. Each tab has a Highlight child and
            // a UIDragObject that moves the whole StoreCategories row, not the tab alone.
            GameObject tab = Button((i + 1).ToString(), categories, go, "ClickedCategoryObject");
            Obj("Highlight", tab);
            Add<UIDragObject>(tab).target = categories.transform;
            store.StoreCategorySlots[i] = tab;
        }

        GameObject grid = Obj("Grid", go);
        Add<SpringPosition>(grid);
        store.GridObject = grid;
        // two rows, a column every 128 units: at rest the grid shows four columns
        for (int i = 1; i <= 26; i++)
            PurchaseSlot("PurchaseSlot" + i, grid).transform.localPosition = new Vector3(64f + 128f * ((i - 1) / 2), 90f - 180f * ((i - 1) % 2), 0f);

        // the offers row of the crystals category, hidden until that category is shown
        GameObject offers = Obj("MoreCrystalsGroup", go);
        Button("EarnFreeCrystalsButton", offers, go, "LaunchTapjoyOfferWall", "EARN_FREE_CRYSTALS");
        // The group is turned off right after its button is made, so it starts hidden along with
        // all its children.
        offers.SetActiveRecursively(false);
        store.MoreCrystalsGroup = offers;

        store.SmallDescriptionGroup = Obj("SmallDescriptionGroup", go);
        // Both description groups have a Title label and a Text label; only the Text labels'
        // objects are kept on the store.
        Label("Title", store.SmallDescriptionGroup, "");
        store.SmallDescriptionGroupText = Label("Text", store.SmallDescriptionGroup, "").gameObject;
        store.LargeDescriptionGroup = Obj("LargeDescriptionGroup", go);
        Label("Title", store.LargeDescriptionGroup, "");
        store.LargeDescriptionGroupText = Label("Text", store.LargeDescriptionGroup, "").gameObject;

        store.ButtonGift = Button("GiftButton", go, go, "OnClickGiftButton");
        // The gift dialog comes from the same Dialog builder as the menu's drop-down, but it is
        // parented to the store and starts inactive. The store keeps its GameObject, not the
        // DropDownDialog.
        giftDialog = Dialog("GiftDialog", go);
        giftDialog.gameObject.SetActiveRecursively(false);
        store.dropDownDialog = giftDialog.gameObject;

        // The catalogue is built last, under the store object, and handed to the store.
        storeInfo = BuildCatalogue(go);
        store.storeInfo = storeInfo;
    }

    /// A store slot with the children StoreSlotHelper finds by name.
    GameObject PurchaseSlot(string name, GameObject grid)
    {
        // The slot object only exists once Button returns, so its UIButtonMessage is made with no
        // target and then pointed at the slot itself. The slot's StoreSlotHelper then receives
        // SlotBackgroundPress.
        GameObject slot = Button(name, grid, null, "SlotBackgroundPress");
        slot.GetComponent<UIButtonMessage>().target = slot;
        Add<StoreSlotHelper>(slot);
        // As with the tabs, dragging any slot moves the whole grid.
        Add<UIDragObject>(slot).target = grid.transform;

        // the art of the boxes, the new tag and the lock, in words
        Label("ActiveBoxLabel", Button("ActiveBox", slot, slot, "SlotActivePress"), "Use");
        Label("ActiveBoxCheckedLabel", Button("ActiveBoxChecked", slot, slot, "SlotActivePress"), "In use");
        Obj("BannerBgrd", slot);
        Label("BannerLabel", slot, "");
        GameObject buttons = Obj("Buttons", slot);
        // BuyButton is nested under a Buttons child, so its path is
        // PurchaseSlotN/Buttons/BuyButton, and it sends ButtonPress to the slot.
        Button("BuyButton", buttons, slot, "ButtonPress", "BUY");
        Label("ComingSoonLabel", slot, "", "COMING_SOON");
        Obj("CountBackground", slot);
        Label("CountLabel", slot, "");
        Sprite("Item", slot, "");
        Label("NewTag", slot, "New!");
        Obj("Highlight", slot);
        Label("PriceLabel", slot, "");
        Obj("PriceTag_Blank", slot);
        Obj("PriceTag_Crystals", slot);
        Obj("PriceTag_Gold", slot);
        Label("YouOwnLabel", slot, "");
        Label("Lock", slot, "Locked");
        return slot;
    }

    /// <summary>
    /// Shorthands for the catalogue's cost units; the builders below take them as the unit
    /// argument.
    /// </summary>
    const StoreInfo.CurrencyType InGold = StoreInfo.CurrencyType.Gold;
    const StoreInfo.CurrencyType InCrystals = StoreInfo.CurrencyType.Crystals;

    /// The catalogue: a few items in each category. The first gold and crystals items are named
    /// "Gold" and "Crystals", the names the gift server hands out.
    StoreInfo BuildCatalogue(GameObject storeObject)
    {
        GameObject go = Obj("StoreInfo", storeObject);
        StoreInfo info = Add<StoreInfo>(go);
        // Every item and award sprite is made under this object. It is made inactive before any
        // sprite is added, so the sprites never show there; the catalogue only holds them as
        // references.
        m_itemSprites = Obj("ItemSprites", go);
        m_itemSprites.active = false;

        // exchanges (otherInAppID "kindle"): the price is in the other currency; the only items of builds
        // without in-app purchases, which read the kindle lists (this build sells for dollars)
        StoreInfo.CurrencyItem goldForCrystals = Currency("Gold for Crystals", "Trade 10 crystals for 5,000 gold.", 5000, 10, "", "10 crystals");
        goldForCrystals.currencyType = InCrystals;
        goldForCrystals.otherInAppID = "kindle";
        info.kindleGoldCategory.items = new[] { goldForCrystals };
        StoreInfo.CurrencyItem crystalsForGold = Currency("Crystals for Gold", "Trade 10,000 gold for 10 crystals.", 10, 10000, "", "10,000 gold");
        crystalsForGold.currencyType = InGold;
        crystalsForGold.otherInAppID = "kindle";
        info.kindleCrystalsCategory.items = new[] { crystalsForGold };

        info.goldCategory.items = new[]
        {
            Currency("Gold", "A pouch of 5,000 gold.", 5000, 1, "ww_gold_5000", ""),
            Currency("Sack of Gold", "A sack of 30,000 gold.", 30000, 5, "ww_gold_30000", ""),
            Currency("Chest of Gold", "A chest of 75,000 gold.", 75000, 10, "ww_gold_75000", "Best value!")
        };
        info.crystalsCategory.items = new[]
        {
            Currency("Crystals", "A handful of 10 crystals.", 10, 1, "ww_crystals_10", ""),
            Currency("Pouch of Crystals", "A pouch of 60 crystals.", 60, 5, "ww_crystals_60", ""),
            Currency("Free Crystals", "Earn free crystals by trying offers.", 0, 0, "", "Free!")
        };
        // The third crystals item is made with quantity 0, cost 0 and no in-app ID. It is set
        // apart by its own otherInAppID marker rather than by a price.
        info.crystalsCategory.items[2].otherInAppID = "tapjoy";

        // the pets and the back tiles in the order of their types: the store finds the active one's slot by its type
        info.petsCategory.items = new[]
        {
            Pet("Dragon", "Your faithful dragon burns a cross of bottles.", M3Pet.PetType.Dragon, 0, InGold, 0),
            Pet("Black Cat", "A lucky cat that burns bottles like a dragon.", M3Pet.PetType.BlackCat, 8000, InGold, 0),
            Pet("Mouse", "A brave little mouse with a fiery breath.", M3Pet.PetType.Mouse, 5000, InGold, 0),
            Pet("Frog", "A frog that spits fire across the cauldron.", M3Pet.PetType.Frog, 10, InCrystals, 0),
            Pet("Raven", "A raven that scorches bottles from above.", M3Pet.PetType.Raven, 12000, InGold, 0),
            Pet("Vampire Bat", "A bat that burns the night's bottles.", M3Pet.PetType.VampireBat, 15, InCrystals, 0),
            Pet("Iguana", "An iguana as hot as the sun.", M3Pet.PetType.Iguana, 20000, InGold, 0),
            Pet("Blue Dragon", "A cool dragon with a blue flame.", M3Pet.PetType.BlueDragon, 20, InCrystals, 0),
            Pet("Snow Owl", "An owl whose cold fire breaks bottles.", M3Pet.PetType.SnowOwl, 30000, InGold, 0),
            Pet("Fairy", "A fairy whose sparks burn bottles.", M3Pet.PetType.Fairy, 30, InCrystals, 0),
            Pet("Pony", "A pony with a fiery mane.", M3Pet.PetType.Pony, 40000, InGold, 0),
            Pet("Elf", "An elf with a torch for every bottle.", M3Pet.PetType.Elf, 40, InCrystals, 0),
            Pet("White Cat", "The queen's own cat. Unlocked at story level 25.", M3Pet.PetType.WhiteCat, 45000, InGold, 24),
            Pet("Green Dragon", "A forest dragon, won in the village's last level.", M3Pet.PetType.GreenDragon, 50000, InGold, 0)
        };
        // NewItem is set by index, so items[7] is Blue Dragon here. Reordering the array moves the
        // New tag to another item.
        info.petsCategory.items[7].NewItem = true;

        info.specialTilesCategory.items = new[]
        {
            Tile("Heart", "Tap it to add a heart to the heart meter.", TileData.TileType.Heart, 5, 2000, InGold, 0),
            Tile("Silver Heart", "Tap it to fill half the heart meter.", TileData.TileType.HeartSilver, 5, 4000, InGold, 0),
            Tile("Gold Heart", "Tap it to fill the heart meter.", TileData.TileType.HeartGold, 5, 5, InCrystals, 0),
            Tile("Small Gold Bag", "Tap it for a little gold.", TileData.TileType.GoldBagSmall, 5, 1500, InGold, 0),
            Tile("Large Gold Bag", "Tap it for a lot of gold.", TileData.TileType.GoldBagLarge, 5, 4, InCrystals, 0),
            Tile("Star", "Tap it and the board makes moves by itself.", TileData.TileType.Star, 5, 3000, InGold, 0),
            Tile("Candy", "Tap it to sweeten every customer.", TileData.TileType.Candy, 5, 2500, InGold, 0),
            Tile("Lightning Bolt", "Tap it to speed the bottles up for a while.", TileData.TileType.LightningBolt, 5, 3, InCrystals, 0),
            Tile("Fire Crystal", "Tap it to burn the bottles around it.", TileData.TileType.FireCrystal, 5, 3500, InGold, 0),
            Tile("Snowflake", "Tap it to freeze the customers' patience for a while.", TileData.TileType.Snowflake, 5, 3000, InGold, 0),
            Tile("Double Score", "Tap it to double the score for a while.", TileData.TileType.X2, 5, 4000, InGold, 0),
            Tile("Triple Score", "Tap it to triple the score for a while.", TileData.TileType.X3, 5, 6, InCrystals, 0),
            // the story pieces: awarded by the story and sold once its level is reached
            Tile("Bigfoot Potion", "Bigfoot comes to the shop. Unlocked at story level 24.", TileData.TileType.BottleBigfoot, 1, 30, InCrystals, 23),
            Tile("Squire Potion", "The squire comes to the shop. Unlocked at story level 36.", TileData.TileType.BottleSquire, 1, 40, InCrystals, 35),
            Tile("Farmer Potion", "The farmer comes to the shop. Unlocked at story level 48.", TileData.TileType.BottleFarmer, 1, 50, InCrystals, 47)
        };
        // Index 7 of the tiles is Lightning Bolt.
        info.specialTilesCategory.items[7].NewItem = true;

        info.backgroundTilesCategory.items = new[]
        {
            Back("Dark Brown Tiles", "The workshop's plain tiles.", M3BackTile.BackTileType.NormalDarkBrown, 0, InGold),
            Back("Dark Red Tiles", "Flip them all for a bonus.", M3BackTile.BackTileType.DarkRed, 5000, InGold),
            Back("Silver Tiles", "Flip them all for a bonus.", M3BackTile.BackTileType.Silver, 10000, InGold),
            Back("Dark Purple Tiles", "Flip them all for a bonus.", M3BackTile.BackTileType.DarkPurple, 12000, InGold),
            Back("Heart Tiles", "Flip them all to cheer every customer.", M3BackTile.BackTileType.Heart, 15, InCrystals),
            Back("Star Tiles", "Flip them all to burn every bottle and finish every order.", M3BackTile.BackTileType.Star, 20, InCrystals),
            Back("Snowflake Tiles", "Flip them all to freeze the customers' patience.", M3BackTile.BackTileType.Snowflake, 18, InCrystals),
            Back("Double Tiles", "Flip them all for a bigger bonus.", M3BackTile.BackTileType.X2, 20000, InGold),
            Back("Triple Tiles", "Flip them all for the biggest bonus.", M3BackTile.BackTileType.X3, 30, InCrystals),
            Back("Flower Tiles", "Flip them all to see the picture.", M3BackTile.BackTileType.PictureFlowers, 25000, InGold),
            Back("Annie Tiles", "Flip them all to see Annie.", M3BackTile.BackTileType.PictureAnnie, 35000, InGold)
        };
        // Index 9 of the back tiles is Flower Tiles.
        info.backgroundTilesCategory.items[9].NewItem = true;

        // all nine colours, so that the store can count the six in play
        info.potionsCategory.items = new[]
        {
            Potion("Blue Potion", TileData.TileType.BottleBlue, 0, InGold),
            Potion("Green Potion", TileData.TileType.BottleGreen, 0, InGold),
            Potion("Purple Potion", TileData.TileType.BottlePurple, 0, InGold),
            Potion("Red Potion", TileData.TileType.BottleRed, 0, InGold),
            Potion("White Potion", TileData.TileType.BottleWhite, 0, InGold),
            Potion("Yellow Potion", TileData.TileType.BottleYellow, 0, InGold),
            Potion("Brown Potion", TileData.TileType.BottleBrown, 10000, InGold),
            Potion("Orange Potion", TileData.TileType.BottleOrange, 15000, InGold),
            Potion("Black Potion", TileData.TileType.BottleBlack, 25, InCrystals),
            Potion("Gold Red Potion", TileData.TileType.GoldBottleRed, 10, InCrystals)
        };
        return info;
    }

    /// <summary>
    /// Each call makes a new sprite object under m_itemSprites, named after the sprite. Calling the
    /// same name twice, as the Green Dragon pet and its map award do, gives two separate objects.
    /// </summary>
    UISprite ItemSprite(string spriteName)
    {
        return Sprite(spriteName, m_itemSprites, spriteName);
    }

    /// <summary>
    /// The sprite name is "store_" plus the item name with spaces removed, lowercased. "Sack of
    /// Gold" becomes "store_sackofgold". The banner text goes to bannerDescription, and an empty
    /// inAppId leaves the item without an in-app ID.
    /// </summary>
    StoreInfo.CurrencyItem Currency(string name, string description, int quantity, int costDollars, string inAppId, string banner)
    {
        return new StoreInfo.CurrencyItem
        {
            itemName = name,
            description = description,
            bannerDescription = banner,
            sprite = ItemSprite("store_" + name.Replace(" ", "").ToLowerInvariant()),
            quantity = quantity,
            costDollars = costDollars,
            androidInAppID = inAppId
        };
    }

    /// <summary>
    /// The sprite name comes from the pet type, "pet_" plus the enum name lowercased, so BlackCat
    /// gives "pet_blackcat". lockedLevel 0 leaves the pet unlocked from the start.
    /// </summary>
    StoreInfo.PetItem Pet(string name, string description, M3Pet.PetType type, int cost, StoreInfo.CurrencyType unit, int lockedLevel)
    {
        return new StoreInfo.PetItem
        {
            itemName = name,
            description = description,
            sprite = ItemSprite("pet_" + type.ToString().ToLowerInvariant()),
            cost = cost,
            costUnit = unit,
            lockedLevel = lockedLevel,
            petType = type
        };
    }

    /// <summary>
    /// The sprite is "item_" plus the tile type lowercased, e.g. X2 gives "item_x2". Quantity is
    /// how many tiles one purchase gives.
    /// </summary>
    StoreInfo.TileItem Tile(string name, string description, TileData.TileType type, int quantity, int cost, StoreInfo.CurrencyType unit, int lockedLevel)
    {
        return new StoreInfo.TileItem
        {
            itemName = name,
            description = description,
            sprite = ItemSprite("item_" + type.ToString().ToLowerInvariant()),
            quantity = quantity,
            cost = cost,
            costUnit = unit,
            lockedLevel = lockedLevel,
            tileType = type
        };
    }

    /// <summary>
    /// The description is built from the name: "Blue Potion" gives "Customers will order blue
    /// potions." Each potion is sold one at a time and is never level-locked.
    /// </summary>
    StoreInfo.TileItem Potion(string name, TileData.TileType type, int cost, StoreInfo.CurrencyType unit)
    {
        return Tile(name, "Customers will order " + name.ToLowerInvariant() + "s.", type, 1, cost, unit, 0);
    }

    /// <summary>
    /// The sprite is "backtile_" plus the type lowercased, e.g. NormalDarkBrown gives
    /// "backtile_normaldarkbrown". Back tiles carry no quantity or lockedLevel.
    /// </summary>
    StoreInfo.BackgroundTileItem Back(string name, string description, M3BackTile.BackTileType type, int cost, StoreInfo.CurrencyType unit)
    {
        return new StoreInfo.BackgroundTileItem
        {
            itemName = name,
            description = description,
            sprite = ItemSprite("backtile_" + type.ToString().ToLowerInvariant()),
            cost = cost,
            costUnit = unit,
            backgroundTileType = type
        };
    }

    // ---- the story map ----

    static readonly string[] s_mapNames = { "MAP_VILLAGE", "MAP_FARM", "MAP_FOREST", "MAP_CASTLE" };

    void BuildMap(GameObject root)
    {
        GameObject go = Obj("StoryMap", root);
        map = Add<MapScreen>(go);
        Add<UIPanel>(go);
        map.prefs = prefHelper;
        // The map shares the static background sprite made in BuildMainPage, so BuildMap must run
        // after it.
        map.storeBackground = menu.goStaticStoreBackground;

        GameObject content = Obj("MapContentRoot", go);
        map.MapContentRoot = content;
        map.mapHeaderText = Label("MapHeader", content, "");
        map.starCountText = Label("MapStars", content, "");
        map.LeftScrollArrow = Button("PrevPageButton", content, go, "PrevPage");
        map.RightScrollArrow = Button("NextPageButton", content, go, "NextPage");
        // Four page dots and four pages. Each dot starts with the empty dot sprite.
        map.pageDots = new GameObject[4];
        map.pages = new StoryPage[4];
        for (int p = 0; p < 4; p++)
        {
            map.pageDots[p] = Sprite("PageDot" + (p + 1), content, "story_pagedots_empty").gameObject;
            map.pages[p] = MapPage(p, content);
        }

        map.textRoot = Obj("TextRoot", go);
        map.TextBox = Label("TextBox", map.textRoot, "");

        GameObject requirementsObject = Obj("LevelRequirements", go);
        StoryRequirements requirements = Add<StoryRequirements>(requirementsObject);
        requirements.levelNum = Label("RequiredLevel", requirementsObject, "");
        requirements.goldRequirements = new UILabel[3];
        requirements.crystalRequirements = new UILabel[3];
        requirements.customerRequirements = new UILabel[3];
        // One label of each kind per star count, named like "Required1StarGold" for s = 0.
        for (int s = 0; s < 3; s++)
        {
            string stars = (s + 1) + "Star";
            requirements.goldRequirements[s] = Label("Required" + stars + "Gold", requirementsObject, "");
            requirements.crystalRequirements[s] = Label("Required" + stars + "Crystals", requirementsObject, "");
            requirements.customerRequirements[s] = Label("Required" + stars + "Customers", requirementsObject, "");
        }
        map.LevelRequirementsRoot = requirementsObject;

        // StoryLevels makes award sprites through ItemSprite, which needs m_itemSprites from the
        // store's catalogue. This is another reason BuildMap runs after BuildStore.
        map.levels = StoryLevels();
        menu.goStoryMapScreen = go;
    }

    StoryPage MapPage(int p, GameObject parent)
    {
        GameObject go = Obj("Page" + (p + 1), parent);
        StoryPage page = Add<StoryPage>(go);
        page.MapNameKey = s_mapNames[p];
        // Twelve levels and eleven paths per page, one path between each pair of neighbouring
        // levels.
        page.levels = new StoryLevelItem[12];
        page.paths = new GameObject[11];
        for (int i = 0; i < 12; i++)
            page.levels[i] = LevelItem(p * 12 + i, go);
        for (int i = 0; i < 11; i++)
            page.paths[i] = Obj("Page" + (p + 1) + "Path" + (i + 1), go);
        return page;
    }

    /// A level on the map: pressing it selects it (when it is unlocked).
    StoryLevelItem LevelItem(int level, GameObject parent)
    {
        string name = "Level" + (level + 1);
        // As with the store slots, the button is made without a target and then aimed at itself,
        // so OnSelected reaches this level's StoryLevelItem.
        GameObject go = Button(name, parent, null, "OnSelected");
        go.GetComponent<UIButtonMessage>().target = go;
        StoryLevelItem item = Add<StoryLevelItem>(go);
        // nRealLevel keeps the zero-based index, while the object names and the visible label use
        // level + 1.
        item.nRealLevel = level;
        item.goBackground = Obj(name + "Background", go);
        item.goAlert = Obj(name + "Alert", go);
        item.goComplete = Obj(name + "Complete", go);
        item.goLabel = Label(name + "Label", go, (level + 1).ToString()).gameObject;
        item.goLock = Obj(name + "Lock", go);
        item.goSelectHighlight = Obj(name + "Highlight", go);
        item.goStars = new GameObject[3];
        for (int s = 0; s < 3; s++)
            item.goStars[s] = Obj(name + "Star" + (s + 1), go);
        return item;
    }

    /// 48 levels, 12 on each map, harder with each: time, the goals for one, two and three stars,
    /// and an award at the end of each map (a pet, then the story pieces).
    MapScreen.LevelRequirements[] StoryLevels()
    {
        MapScreen.LevelRequirements[] levels = new MapScreen.LevelRequirements[48];
        for (int i = 0; i < levels.Length; i++)
        {
            // stage is the map (0 to 3) and step is the level within it (0 to 11). Each goal grows
            // with both.
            int stage = i / 12;
            int step = i % 12;
            // Level 0 needs 3 customers and 150 gold in 90 units of time. Two stars need 5
            // customers and 225 gold, and three stars need 7 and 300. Level 47 (stage 3, step 11)
            // needs 14 customers and 1150 gold in 190. Gold is always a multiple of 50, so gold *
            // 3 / 2 never loses a remainder.
            int customers = 3 + step / 2 + 2 * stage;
            int gold = 150 + 50 * step + 150 * stage;
            levels[i] = new MapScreen.LevelRequirements
            {
                time = 90 + 5 * step + 15 * stage,
                OneStar = new MapScreen.PerStar { Customers = customers, Gold = gold, Crystals = 0 },
                TwoStar = new MapScreen.PerStar { Customers = customers + 2, Gold = gold * 3 / 2, Crystals = stage },
                ThreeStar = new MapScreen.PerStar { Customers = customers + 4, Gold = gold * 2, Crystals = 1 + stage },
                award = new MapScreen.Award { pet = M3Pet.PetType.Invalid, tile = TileData.TileType.BottleBlack },
                LevelDescriptionKey = ""
            };
        }
        // Indices 11, 23, 35 and 47 are the last level of each 12-level map, i.e. Level12,
        // Level24, Level36 and Level48.
        levels[11].award = Award(M3Pet.PetType.GreenDragon, TileData.TileType.BottleBlack, 0, "pet_greendragon");
        levels[23].award = Award(M3Pet.PetType.Invalid, TileData.TileType.BottleBigfoot, 1, "item_bottlebigfoot");
        levels[35].award = Award(M3Pet.PetType.Invalid, TileData.TileType.BottleSquire, 1, "item_bottlesquire");
        levels[47].award = Award(M3Pet.PetType.Invalid, TileData.TileType.BottleFarmer, 1, "item_bottlefarmer");
        return levels;
    }

    MapScreen.Award Award(M3Pet.PetType pet, TileData.TileType tile, int count, string spriteName)
    {
        // The award's sprite comes from ItemSprite, so it is a new object under m_itemSprites,
        // apart from the catalogue item of the same name.
        return new MapScreen.Award { pet = pet, tile = tile, count = count, sprite = ItemSprite(spriteName) };
    }
}

/// Stands in for an animation event at the end of a clip (the stand-in's clips hold no events):
/// when the clip named here plays to its end on this object, functionName is sent to target.
public class ClipEndMessage : MonoBehaviour
{
    public string clip;
    public GameObject target;
    public string functionName;

    bool m_playing;

    void Update()
    {
        // This reads the clip's state on the object's Animation each frame and compares it with
        // last frame's.
        AnimationState state = animation[clip];
        bool playing = state != null && state.enabled;
        // The message is sent only on the frame the clip goes from playing to stopped, and only if
        // its time has reached its length. A clip that is stopped before its end sends nothing.
        // DontRequireReceiver means a target without the function raises no error.
        if (m_playing && !playing && state.time >= state.length)
            target.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
        // Saving this frame's state means one play sends the message at most once, and the next
        // play can send it again.
        m_playing = playing;
    }
}
