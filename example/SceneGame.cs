// The board's part of the scene (see Scene.cs): Match3 and everything the game scripts are given or
// find by name, with the values the Unity scene held. One world unit is one screen pixel (the camera
// shows 480x800 around the origin). A "plane" is 10 units across times its scale, as in Unity, where
// the scripts read the scale (Match3's board, the heart meter's bar, the finished orders).
using System;
using UnityEngine;

public partial class Scene
{
    // The board: 6x6 cells of 64x60 around BoardCentre, the spacing the help overlay's masks assume.
    public const int BoardRows = 6;
    public const int BoardCols = 6;
    /// <summary>
    /// With 64 units a cell across and 60 down, the board's plane is 384 by 360 units. BuildBoard's
    /// scale and collider, the hint sizes and the back tiles are all derived from these constants,
    /// so changing one moves them together.
    /// </summary>
    public const float CellWidth = 64f;
    public const float CellHeight = 60f;
    /// <summary>
    /// With the 6x6 board centred 95 units below the origin, the grid spans x from -192 to 192 and
    /// y from 85 down to -275.
    /// </summary>
    public static readonly Vector3 BoardCentre = new Vector3(0f, -95f, 0f);

    public GameObject match3Root;                       // the game's root (MainMenuManager.Match3Root)
    public GameObject board;                            // Match3's object: it takes the mouse for the grid
    public M3ScoreKeeper scoreKeeper;
    public M3GoldKeeper goldKeeper;
    public M3CrystalKeeper crystalKeeper;
    public M3HeartMeter heartMeter;
    public M3Customer[] customers;                      // left, middle, right
    public M3Pet pet;                                   // the dragon
    public M3Shop shop;
    public M3Popups popups;
    public M3QuestTracker questTracker;                 // on Match3's object
    public M3AchievementTracker achievementTracker;     // on Match3's object
    public TimerBar timerBar;
    public StoryRequirementsInGame starRequirementsInGame;
    public InGameDropDownPopup requirementsPopup;       // the in-game drop-down that lists the level's goals
    public HelpOverlayManager helpOverlay;
    public TileData[] tileTemplates;                    // by TileData.TileType
    public M3CustomerData[] customerData;               // by bottle colour (TileType 0-8), then the alt customers
    public M3BackTile[] backTiles;                      // by M3BackTile.BackTileType

    /// <summary>
    /// Holders and shared templates that the Build steps hand to one another. m_sounds and
    /// m_effects must exist before any Sfx or Effect call. Each effect object is built once and
    /// then given to every customer portrait or counter that uses it.
    /// </summary>
    GameObject m_sounds;
    GameObject m_effects;
    GameObject m_heartFillEffect;
    GameObject m_deliveredEffect;
    GameObject[] m_heartEffects;
    GameObject m_paymentGold;
    GameObject m_paymentCrystal;

    /// The world position of a board cell's centre (row 0 is the top, col 0 the left), where a drag
    /// on the board starts and ends: the same as Match3's GridSpace.Position.
    public static Vector3 CellPosition(int row, int col)
    {
        // Worked for cell (0, 0): left = 0 - 6*64/2 = -192 and top = -95 + 6*60/2 = 85, giving
        // (-160, 55). Cell (5, 5) gives (160, -245).
        float left = BoardCentre.x - BoardCols * CellWidth / 2f;
        float top = BoardCentre.y + BoardRows * CellHeight / 2f;
        return new Vector3(left + (col + 0.5f) * CellWidth, top - (row + 0.5f) * CellHeight, BoardCentre.z);
    }

    void BuildGame()
    {
        match3Root = Obj("Match3Root", sceneRoot);
        // These two holders come first because Sfx and Effect parent every sound and effect
        // template under them.
        m_sounds = Obj("Sounds", match3Root);
        m_effects = Obj("Effects", match3Root);

        // The order matters. The shop comes before the keepers, snowflakes and snow tile that
        // receive it. The effects come before the portraits that share them. The customers come
        // before the heart meter, which takes m_heartFillEffect from BuildCustomers.
        BuildBoard();
        BuildShop();
        BuildKeepers();
        BuildStoryParts();
        BuildEffects();
        BuildTiles();
        BuildCustomers();
        BuildPet();
        BuildHeartMeter();
        BuildBackTiles();
        BuildPopups();
        BuildHelpOverlay();
    }

    // ---- helpers ----

    /// A plane with a renderer, at a world position.
    GameObject Sprite(string name, GameObject parent, Vector3 position, Vector3 scale, bool shown = true)
    {
        // Obj puts the new object at its parent's origin. Setting the world position afterwards
        // overrides that, so a sprite's position is given in world units whatever its parent's
        // position at build time.
        GameObject go = Obj(name, parent);
        go.transform.position = position;
        go.transform.localScale = scale;
        // Host.Show reads this renderer flag to tell whether the hints and the crash display are
        // drawn, so shown sets their starting state.
        Add<Renderer>(go).enabled = shown;
        return go;
    }

    /// An effect template: its copies are started and get rid of themselves (M3Suicide, off here).
    GameObject Effect(string name, float lifetime)
    {
        // A template sits at the origin under Effects, hidden, at plane scale 6, which is 60
        // units. Its M3Suicide carries the lifetime but is switched off on the template itself.
        GameObject go = Sprite(name, m_effects, Vector3.zero, new Vector3(6f, 6f, 6f), false);
        M3Suicide suicide = Add<M3Suicide>(go);
        suicide.lifetime = lifetime;
        suicide.enabled = false;
        return go;
    }

    M3AudioClip Sfx(string name)
    {
        // Each call makes a new object and a new clip, even for a name used before. BuildPet runs
        // once per pet type, so every pet gets its own dragonLevel, dragonFull and dragonfire
        // sound objects.
        M3AudioClip sfx = Add<M3AudioClip>(Obj(name, m_sounds));
        sfx.clip = Sound(name);
        return sfx;
    }

    UILabel LabelAt(string name, GameObject parent, Vector3 position)
    {
        // The label has no localization key and its text starts empty. Its world position is set
        // after Label's Obj has put it at the parent's origin.
        UILabel label = Label(name, parent, "");
        label.transform.position = position;
        return label;
    }

    // ---- Match3 ----

    void BuildBoard()
    {
        // This is Match3's own object from BuildCore, reparented here under the game's root.
        board = match3.gameObject;
        board.transform.parent = match3Root.transform;
        board.transform.position = BoardCentre;
        // a plane scaled to the board: Match3 takes its width from x and its height from z
        float width = BoardCols * CellWidth / 10f;
        float height = BoardRows * CellHeight / 10f;
        board.transform.localScale = new Vector3(width, height, height);
        // The collider's 10 by 10 local size is scaled by the same 38.4 and 36, so it spans the
        // whole grid. A ray from Host's MouseDown anywhere over a cell hits this object.
        Add<BoxCollider>(board).size = new Vector3(10f, 10f, 1f);
        Add<MouseLike>(board);
        match3.source = Add<AudioSource>(board);
        questTracker = Add<M3QuestTracker>(board);
        achievementTracker = Add<M3AchievementTracker>(board);

        match3.prefHelper = prefHelper;
        match3.rows = BoardRows;
        match3.cols = BoardCols;
        match3.moveTime = 0.08f;
        match3.moveScale = 0.9f;
        match3.fallStagger = 0.03f;
        match3.fillStagger = 0.05f;
        match3.hintDelay = 5f;
        match3.hintDuration = 2f;
        match3.hintZOffset = -1f;
        match3.pctCustPayCrystals = 10f;

        GameObject displays = Obj("BoardDisplays", match3Root);
        // One cell's plane scale: 6.4 in x, and 6 in y and z, which is 64 by 60 units. The
        // horizontal hint doubles x to cover two cells side by side. The vertical hint doubles y
        // and z to cover two cells stacked.
        Vector3 cell = new Vector3(CellWidth / 10f, CellHeight / 10f, CellHeight / 10f);
        // All the hints start hidden at BoardCentre. Host.Show lists one only while its renderer
        // is on. It then names the cells whose centres lie within 36 units of it (0.6 of the
        // shorter 60-unit cell side).
        match3.h_hint = Sprite("HintHorizontal", displays, BoardCentre, new Vector3(cell.x * 2f, cell.y, cell.z), false);
        match3.v_hint = Sprite("HintVertical", displays, BoardCentre, new Vector3(cell.x, cell.y * 2f, cell.z * 2f), false);
        match3.s_hint = Sprite("HintSelect", displays, BoardCentre, cell, false);
        match3.selectDisplay = Sprite("SelectDisplay", displays, BoardCentre, cell, false);
        // The crash display is board-sized, 3 units nearer the camera than the board, and hidden
        // at start. Host.Show reports a locked cauldron whenever its renderer is on.
        match3.crashDisplay = Sprite("CrashDisplay", displays, BoardCentre + new Vector3(0f, 0f, -3f), new Vector3(width, height, height), false);
        // Of the displays built here, only the open sign starts visible. It sits at y 300, near
        // the top of the 800-unit-tall view.
        match3.openSign = Sprite("OpenSign", match3Root, new Vector3(0f, 300f, -2f), new Vector3(10f, 4f, 4f));

        // One sound object for each match length, from three to seven tiles.
        match3.match3Sound = Sfx("match3");
        match3.match4Sound = Sfx("match4");
        match3.match5Sound = Sfx("match5");
        match3.match6Sound = Sfx("match6");
        match3.match7Sound = Sfx("match7");
        match3.readySound = Sfx("ready");
        match3.hintSound = Sfx("hint");
        match3.goodMoveSound = Sfx("goodMove");
        match3.badMoveSound = Sfx("badMove");
        match3.lockSound = Sfx("lock");
        match3.unlockSound = Sfx("unlock");

        // the quests' rewards and skip cost are the menu's (SceneMenu.cs)
        questTracker.prefHelper = prefHelper;
    }

    void BuildShop()
    {
        GameObject go = Obj("Shop", match3Root);
        // The shop sits at z 20, behind the customers at z 0. Its background spans 48 by 18 plane
        // scale, which is 480 by 180 units: the full width of the view.
        go.transform.position = new Vector3(0f, 230f, 20f);
        shop = Add<M3Shop>(go);
        shop.match3 = match3;
        Sprite("ShopBackground", go, new Vector3(0f, 230f, 20f), new Vector3(48f, 18f, 18f));
        GameObject door = Sprite("Door", go, new Vector3(0f, 250f, 15f), new Vector3(8f, 12f, 12f));
        // The door animates as a 4-column strip at 8 frames a second.
        M3AnimTexture doorAnim = Add<M3AnimTexture>(door);
        doorAnim.cols = 4;
        doorAnim.framesPerSecond = 8f;
        shop.door = doorAnim;
        shop.doorSound = Sfx("door");
        shop.snow = Sprite("Snow", go, new Vector3(0f, 230f, 5f), new Vector3(48f, 18f, 18f), false);
        // the multipliers' sprites; M3Shop puts them in its slots and shows them
        shop.sprite2x = Sprite("Points2x", go, Vector3.zero, new Vector3(2f, 2f, 2f));
        shop.sprite3x = Sprite("Points3x", go, Vector3.zero, new Vector3(2f, 2f, 2f));
        // the stores of the story's later maps (farm, forest, castle)
        shop.altBackgrounds = new GameObject[3];
        // Three alternate backgrounds, numbered 2 to 4 by name, sit at z 19, one unit nearer the
        // camera than the base background.
        for (int i = 0; i < 3; i++)
            shop.altBackgrounds[i] = Sprite("ShopBackground" + (i + 2), go, new Vector3(0f, 230f, 19f), new Vector3(48f, 18f, 18f));
    }

    void BuildKeepers()
    {
        // Match3 moves the root up in story mode, so it stays at the origin
        GameObject root = Obj("ScoreDisplayRoot", match3Root);
        // Obj leaves the root at its parent's origin, and the keepers' labels below are placed in
        // world units beneath it.
        match3.scoreDisplayRoot = root;

        // The three counters share the top row at y 370: gold at x -150, score at 0 and crystals
        // at 150. BuildEffects starts the gold and crystal payment effects from the same two
        // points.
        scoreKeeper = Add<M3ScoreKeeper>(LabelAt("Score", root, new Vector3(0f, 370f, -1f)).gameObject);
        scoreKeeper.shop = shop;

        goldKeeper = Add<M3GoldKeeper>(LabelAt("Gold", root, new Vector3(-150f, 370f, -1f)).gameObject);
        goldKeeper.shop = shop;
        goldKeeper.prefHelper = prefHelper;
        // The fields named for match lengths 3 to 7 get 1, 2, 5, 10 and 20 gold. The combo fields
        // for 2 to 4 get 5, 10 and 20, and the chain scales are 2, 3 and 4.
        goldKeeper.match3Gold = 1;
        goldKeeper.match4Gold = 2;
        goldKeeper.match5Gold = 5;
        goldKeeper.match6Gold = 10;
        goldKeeper.match7Gold = 20;
        goldKeeper.combo2Gold = 5;
        goldKeeper.combo3Gold = 10;
        goldKeeper.combo4Gold = 20;
        goldKeeper.chain2Scale = 2;
        goldKeeper.chain3Scale = 3;
        goldKeeper.chain4Scale = 4;
        goldKeeper.item1Heart = 5;
        goldKeeper.item2Heart = 10;
        goldKeeper.item3Heart = 15;
        goldKeeper.item4Heart = 25;
        // The story values equal the free-play ones (5, 10, 15, 25). The allItem values are twice
        // those: 10, 20, 30 and 50.
        goldKeeper.item1HeartStory = 5;
        goldKeeper.item2HeartStory = 10;
        goldKeeper.item3HeartStory = 15;
        goldKeeper.item4HeartStory = 25;
        goldKeeper.allItem1Heart = 10;
        goldKeeper.allItem2Heart = 20;
        goldKeeper.allItem3Heart = 30;
        goldKeeper.allItem4Heart = 50;

        crystalKeeper = Add<M3CrystalKeeper>(LabelAt("Crystals", root, new Vector3(150f, 370f, -1f)).gameObject);
        crystalKeeper.shop = shop;
        crystalKeeper.prefHelper = prefHelper;
        // Only matches of five to seven tiles and 4-combos are given crystals here: 1, 2, 3 and 1.
        crystalKeeper.match5Crystals = 1;
        crystalKeeper.match6Crystals = 2;
        crystalKeeper.match7Crystals = 3;
        crystalKeeper.combo4Crystals = 1;
        crystalKeeper.item1Heart = 1;
        crystalKeeper.item2Heart = 1;
        crystalKeeper.item3Heart = 2;
        crystalKeeper.item4Heart = 3;
        crystalKeeper.allItem4Heart = 1;

        match3.scoreKeeper = scoreKeeper;
        match3.goldKeeper = goldKeeper;
        match3.crystalKeeper = crystalKeeper;
    }

    void BuildStoryParts()
    {
        // The level display sits at y 345, between the counters at 370 and the timer bar at 330.
        match3.levelDisplay = LabelAt("LevelDisplay", match3Root, new Vector3(0f, 345f, -1f)).gameObject;

        GameObject timer = Obj("TimerBar", match3Root);
        timer.transform.position = new Vector3(0f, 330f, -1f);
        timerBar = Add<TimerBar>(timer);
        GameObject fill = Obj("TimerFill", timer);
        // The fill is a UISlicedSprite scaled 300 by 12 under the timer object, and the TimerBar
        // is given it as scaleSprite.
        fill.transform.localScale = new Vector3(300f, 12f, 1f);
        Add<UISlicedSprite>(fill);
        timerBar.scaleSprite = fill;
        // The limit is 120 seconds. Host.Show prints TimeLeft only in story mode, while the timer
        // is active.
        timerBar.timeLimit = 120f;
        timerBar.timeColor2 = 20f;
        timerBar.color2 = Color.red;
        match3.timeKeeper = timerBar;

        GameObject req = Obj("StarRequirementsInGame", match3Root);
        req.transform.position = new Vector3(0f, 300f, -1f);
        starRequirementsInGame = Add<StoryRequirementsInGame>(req);
        starRequirementsInGame.goldLevels = new UILabel[3];
        starRequirementsInGame.crystalLevels = new UILabel[3];
        starRequirementsInGame.CustomerLevels = new UILabel[3];
        for (int i = 0; i < 3; i++)
        {
            // For i = 0, 1 and 2 the columns stand at x -100, 0 and 100. Each column has gold at y
            // 310, crystals at 295 and customers at 280.
            float x = -100f + 100f * i;
            starRequirementsInGame.goldLevels[i] = LabelAt("StarGold" + (i + 1), req, new Vector3(x, 310f, -1f));
            starRequirementsInGame.crystalLevels[i] = LabelAt("StarCrystals" + (i + 1), req, new Vector3(x, 295f, -1f));
            starRequirementsInGame.CustomerLevels[i] = LabelAt("StarCustomers" + (i + 1), req, new Vector3(x, 280f, -1f));
        }
        starRequirementsInGame.soundTrumpets = Sfx("trumpets");
        match3.starDialogDropdown = starRequirementsInGame;

        // the in-game drop-down: gold, crystals and customers for one, two and three stars, row by row
        GameObject popup = Obj("InGameRequirementsPopup", match3Root);
        popup.transform.position = new Vector3(0f, 100f, -6f);
        requirementsPopup = Add<InGameDropDownPopup>(popup);
        requirementsPopup.textLabel = LabelAt("InGamePopupText", popup, new Vector3(0f, 160f, -6f));
        requirementsPopup.rootStoryInfo = Obj("InGamePopupStoryInfo", popup);
        requirementsPopup.requirements = new UILabel[9];
        for (int i = 0; i < 9; i++)
            requirementsPopup.requirements[i] = LabelAt("InGamePopupRequirement" + (i + 1), requirementsPopup.rootStoryInfo, new Vector3(-100f + 100f * (i % 3), 130f - 30f * (i / 3), -6f));
    }

    // Effect templates shared by many owners
    void BuildEffects()
    {
        match3.matchEffect = Effect("FX_match", 0.5f);
        // Unlike the other templates here, the delivered effect is a plain hidden sprite with no
        // M3Suicide.
        m_deliveredEffect = Sprite("FX_delivered", m_effects, Vector3.zero, new Vector3(8f, 8f, 8f), false);
        // The four heart effects, at indices 0 to 3, become each portrait's one- to four-heart
        // effects in CustomerData.
        m_heartEffects = new GameObject[4];
        for (int i = 0; i < 4; i++)
            m_heartEffects[i] = Effect("FX_hearts" + (i + 1), 1f);
        // the customers' payment flies from the counters (it plays "1flip", or "2flip" for a full tip)
        m_paymentGold = Effect("FX_payment_gold", 1f);
        m_paymentGold.transform.position = new Vector3(-150f, 370f, -2f);
        m_paymentCrystal = Effect("FX_payment_crystal", 1f);
        m_paymentCrystal.transform.position = new Vector3(150f, 370f, -2f);
    }

    // ---- tiles ----

    void BuildTiles()
    {
        GameObject holder = Obj("TileTemplates", match3Root);
        GameObject customerHolder = Obj("CustomerPortraits", match3Root);
        // Both arrays are indexed by the enum's integer value, and the loop casts 0 to count-1
        // back to TileData.TileType. This relies on the enum's values running from 0 without gaps.
        int count = Enum.GetNames(typeof(TileData.TileType)).Length;
        tileTemplates = new TileData[count];
        // There are twelve slots. Each basic bottle fills the index of its own tile type in the
        // loop, and AltCustomer fills 9, 10 and 11.
        customerData = new M3CustomerData[12];

        // This one tap sound object is shared as the activateSound of every special tile.
        M3AudioClip tapSound = Sfx("tapSpecial");
        for (int i = 0; i < count; i++)
        {
            TileData.TileType type = (TileData.TileType)i;
            TileData tile = Tile(holder, type);
            tileTemplates[i] = tile;
            if (tile.IsBasicTile())
            {
                // a plain bottle: a customer of its colour orders it
                tile.primaryCustomer = CustomerData(customerHolder, type.ToString().Substring(6));
                customerData[i] = tile.primaryCustomer;
                tile.colorBar = Sprite("ColorBar" + type.ToString().Substring(6), customerHolder, new Vector3(0f, 175f, 1f), new Vector3(10f, 1f, 1f), false);
                tile.completeItem = new Material { name = "Order" + type.ToString().Substring(6) };
            }
            else if (i < (int)TileData.TileType.BottleBigfoot)
            {
                // a special tile, tapped; the store sells them by the piece
                tile.clickTapActivate = true;
                tile.limited = true;
                tile.activateSound = tapSound;
                tile.activateEffect = Effect("FX_" + type, 0.8f);
            }
            else
            {
                // BottleBigfoot, BottleSquire, BottleFarmer: never dropped, they turn on the alt customers
                tile.weight = 0;
                tile.limited = true;
            }
        }

        // gold bottles fill an order of their colour at once
        for (int i = (int)TileData.TileType.GoldBottleBlack; i <= (int)TileData.TileType.GoldBottleYellow; i++)
            ((M3GoldBottle)tileTemplates[i]).baseTile = tileTemplates[i - (int)TileData.TileType.GoldBottleBlack];

        // the alt customers (Pish Party in the store; the story's later maps)
        AltCustomer(customerHolder, 9, TileData.TileType.BottleGreen, TileData.TileType.BottleFarmer, "Farmer", 12);
        // These calls run after the loop because they write into templates the loop made. They
        // fill customerData indices 9 to 11, past the nine bottle colours.
        AltCustomer(customerHolder, 10, TileData.TileType.BottleBrown, TileData.TileType.BottleBigfoot, "Bigfoot", 24);
        AltCustomer(customerHolder, 11, TileData.TileType.BottleBlue, TileData.TileType.BottleSquire, "Squire", 36);
    }

    void AltCustomer(GameObject holder, int index, TileData.TileType bottle, TileData.TileType altType, string name, int minStoryLevel)
    {
        // Each alt customer gets patience times 0.8 and tiles times 1.5. It is hung on one basic
        // bottle together with the story level that bottle needs: Farmer on green from 12, Bigfoot
        // on brown from 24, Squire on blue from 36.
        M3CustomerData data = CustomerData(holder, name);
        data.isAltCustomer = true;
        data.altCustomerType = altType;
        data.patienceModifier = 0.8f;
        data.tilesModifier = 1.5f;
        customerData[index] = data;
        tileTemplates[(int)bottle].altCustomer = data;
        tileTemplates[(int)bottle].minStoryModeLevel = minStoryLevel;
    }

    TileData Tile(GameObject holder, TileData.TileType type)
    {
        // Every template is a visible plane of scale 6 at the holder's origin. Its 10 by 10
        // collider becomes 60 by 60 units once scaled.
        GameObject go = Sprite(type.ToString(), holder, new Vector3(0f, 0f, 0f), new Vector3(6f, 6f, 6f));
        Add<BoxCollider>(go).size = new Vector3(10f, 10f, 1f);
        TileData tile;
        // Special tiles get weights from 1 to 4, against 100 for a plain tile. A Heart (4), for
        // example, weighs 1/25 as much as a plain one.
        switch (type)
        {
            case TileData.TileType.Heart:
                tile = Add<M3Heart>(go);
                tile.weight = 4;
                break;
            case TileData.TileType.HeartSilver:
                tile = Add<M3Heart>(go);
                ((M3Heart)tile).heartPercent = 0.5f;
                tile.weight = 3;
                break;
            case TileData.TileType.HeartGold:
                tile = Add<M3Heart>(go);
                ((M3Heart)tile).heartPercent = 1f;
                tile.weight = 2;
                break;
            case TileData.TileType.GoldBagSmall:
                tile = Add<M3GoldBag>(go);
                tile.weight = 4;
                break;
            case TileData.TileType.GoldBagLarge:
                tile = Add<M3GoldBag>(go);
                ((M3GoldBag)tile).low = 100;
                ((M3GoldBag)tile).high = 200;
                tile.weight = 2;
                break;
            case TileData.TileType.Snowflake:
            case TileData.TileType.SilverSnowflake:
            case TileData.TileType.GoldSnowflake:
                M3Snowflake snowflake = Add<M3Snowflake>(go);
                snowflake.shop = shop;
                // The nested conditionals give the three snowflakes durations of 5, 10 and 20 and
                // weights of 3, 2 and 1, so the longest effect has the lowest weight.
                snowflake.duration = (TileData.TileType.Snowflake == type) ? 5f : (TileData.TileType.SilverSnowflake == type) ? 10f : 20f;
                snowflake.weight = (TileData.TileType.Snowflake == type) ? 3 : (TileData.TileType.SilverSnowflake == type) ? 2 : 1;
                tile = snowflake;
                break;
            case TileData.TileType.Star:
                tile = Add<M3Star>(go);
                tile.weight = 3;
                break;
            case TileData.TileType.X2:
            case TileData.TileType.X3:
                M3Multiplier multiplier = Add<M3Multiplier>(go);
                multiplier.shop = shop;
                multiplier.multiplier = (TileData.TileType.X2 == type) ? 2 : 3;
                multiplier.weight = (TileData.TileType.X2 == type) ? 3 : 2;
                tile = multiplier;
                break;
            case TileData.TileType.Candy:
            case TileData.TileType.Cookie:
            case TileData.TileType.HotChocolate:
                M3Candy candy = Add<M3Candy>(go);
                // Candy, Cookie and HotChocolate hold 1, 2 and 4 hearts, with weights 4, 3 and 2.
                candy.numHearts = (TileData.TileType.Candy == type) ? 1 : (TileData.TileType.Cookie == type) ? 2 : 4;
                candy.weight = (TileData.TileType.Candy == type) ? 4 : (TileData.TileType.Cookie == type) ? 3 : 2;
                tile = candy;
                break;
            case TileData.TileType.LightningBolt:
                tile = Add<M3LightningBolt>(go);
                tile.weight = 3;
                break;
            case TileData.TileType.FireCrystal:
                tile = Add<M3Bomb>(go);
                tile.weight = 3;
                break;
            default:
                // Gold bottles are recognised by their range in the enum. Any other type not named
                // in a case above becomes a plain TileData with weight 100.
                if (type >= TileData.TileType.GoldBottleBlack && type <= TileData.TileType.GoldBottleYellow)
                {
                    tile = Add<M3GoldBottle>(go);
                    tile.weight = 2;
                }
                else
                {
                    tile = Add<TileData>(go);
                    tile.weight = 100;
                }
                break;
        }
        // The type is set last, on whichever subclass was added, so the cases need not repeat it.
        tile.type = type;
        return tile;
    }

    /// A customer's portrait, shown by M3Customer over its counter: child 0 is the crystal badge
    /// shown when the customer pays in crystals.
    M3CustomerData CustomerData(GameObject holder, string name)
    {
        GameObject go = Sprite("Customer" + name, holder, new Vector3(0f, 230f, 2f), new Vector3(8f, 8f, 8f), false);
        // The badge is created before any other child, which is what makes it child 0. A child
        // added above this line would take that place.
        Sprite("CrystalBadge", go, new Vector3(30f, 270f, 1f), new Vector3(0.25f, 0.25f, 0.25f), false);
        Add<M3AnimTexture>(go);
        M3CustomerData data = Add<M3CustomerData>(go);
        // The sad and happy materials are 4-column strips named after the customer, for example
        // Green_sad and Green_happy.
        data.sad = new Material { name = name + "_sad" };
        data.sadCols = 4;
        data.happy = new Material { name = name + "_happy" };
        data.happyCols = 4;
        data.sadEffect = Sprite("SadEffect", go, new Vector3(0f, 230f, 1f), Vector3.one, false);
        data.happyEffect = Sprite("HappyEffect", go, new Vector3(0f, 230f, 1f), Vector3.one, false);
        data.freezeEffect = Sprite("FreezeEffect", go, new Vector3(0f, 230f, 1f), Vector3.one, false);
        // These five effects are the same template objects for every customer, built once in
        // BuildEffects.
        data.deliveredEffect = m_deliveredEffect;
        data.oneHeartEffect = m_heartEffects[0];
        data.twoHeartEffect = m_heartEffects[1];
        data.threeeHeartEffect = m_heartEffects[2];
        data.fourHeartEffect = m_heartEffects[3];
        // Each customer gets its own six sound objects, named after it, for example Green_arrive.
        data.arriveSound = Sfx(name + "_arrive");
        data.sadLeaveSound = Sfx(name + "_sadLeave");
        data.happyLeaveSound = Sfx(name + "_happyLeave");
        data.patienceSound = Sfx(name + "_patience");
        data.itemReadySound = Sfx(name + "_itemReady");
        data.itemDeliveredSound = Sfx(name + "_itemDelivered");
        return data;
    }

    // ---- customers ----

    void BuildCustomers()
    {
        GameObject holder = Obj("Customers", match3Root);
        customers = new M3Customer[3];
        for (int i = 0; i < 3; i++)
        {
            // The slots stand at x -160, 0 and 160. arriveDelay staggers them by 0, 0.5 and 1
            // second.
            float x = -160f + 160f * i;
            GameObject slot = Obj("CustomerSlot" + (i + 1), holder);
            // the patience panel behind the hearts; the portrait rises above it
            GameObject go = Sprite("Customer" + (i + 1), slot, new Vector3(x, 230f, 0f), new Vector3(10f, 2.5f, 2.5f));
            Add<BoxCollider>(go).size = new Vector3(10f, 10f, 1f);
            M3Customer customer = Add<M3Customer>(go);
            customer.match3 = match3;
            customer.shop = shop;
            customer.tileMoveSpeed = 600f;
            customer.arriveDelay = 0.5f * i;
            customer.fillBarBack = Sprite("FillBarBack", slot, new Vector3(x, 175f, 1.5f), new Vector3(10f, 1f, 1f));
            customer.hearts = new GameObject[4];
            for (int h = 0; h < 4; h++)
            {
                // Four hearts sit 24 units apart, centred on the slot. For x = -160 they stand at
                // -196, -172, -148 and -124.
                GameObject heart = Sprite("Heart" + (h + 1), slot, new Vector3(x - 36f + 24f * h, 200f, -1f), new Vector3(2f, 2f, 2f));
                Add<BoxCollider>(heart).size = new Vector3(10f, 10f, 1f);
                customer.hearts[h] = heart;
            }
            // the finished order, dragged up to the customer; M3Customer starts and clears its parent
            GameObject ready = Obj("OrderReady" + (i + 1), slot);
            ready.transform.position = new Vector3(x, 125f, -2f);
            GameObject item = Sprite("CompleteItem" + (i + 1), ready, new Vector3(x, 125f, -2f), new Vector3(5f, 5f, 5f), false);
            Add<BoxCollider>(item).size = new Vector3(10f, 10f, 1f);
            // The collider starts off, so Host's MouseDown ray does not take it, and a deliver
            // command finds nothing to drag until the collider is switched on.
            item.collider.enabled = false;
            Add<MouseLike>(item);
            M3CompleteItem complete = Add<M3CompleteItem>(item);
            complete.customer = customer;
            // fullEffect is the M3CompleteItem itself. Host.Deliver drags from its position to 200
            // units above it.
            customer.fullEffect = complete;
            // All three customers share the two payment templates from BuildEffects.
            customer.paymentGoldEffect = m_paymentGold;
            customer.paymentCrystalEffect = m_paymentCrystal;
            customers[i] = customer;
        }
        match3.customers = customers;

        // the hearts that fly from the heart meter to the customers (Match3 finds it by name)
        m_heartFillEffect = Sprite("FX_heart_fill_customers", holder, new Vector3(0f, 230f, -5f), new Vector3(48f, 10f, 10f), false);
        M3Suicide suicide = Add<M3Suicide>(m_heartFillEffect);
        suicide.lifetime = 1f;
        suicide.startEffect = true;
        suicide.enabled = false;
    }

    // ---- pet and heart meter ----

    /// The pets the store sells, M3Pet.PetType 0 to GreenDragon in its order (the store finds a pet's
    /// slot by its type): each a dragon at heart, in its own art; the one in play is the store's active pet.
    void BuildPet()
    {
        // The loop counts down from GreenDragon to 0, so each PetType gets exactly one object. The
        // dragon's object is the one kept in the pet field.
        for (int i = (int)M3Pet.PetType.GreenDragon; i >= 0; i--)
            BuildPet((M3Pet.PetType)i);
    }

    void BuildPet(M3Pet.PetType type)
    {
        // Every pet shares this spot at the bottom left. The heart meter mirrors it at x 200.
        Vector3 at = new Vector3(-200f, -335f, -5f);
        GameObject go = Sprite(M3Pet.PetType.Dragon == type ? "Dragon" : type.ToString(), match3Root, at, Vector3.one);
        // The pet's scale is one, so this collider's size is in units: 60 by 60.
        Add<BoxCollider>(go).size = new Vector3(60f, 60f, 1f);
        Add<MouseLike>(go);
        M3Dragon dragon = Add<M3Dragon>(go);
        if (M3Pet.PetType.Dragon == type)
            pet = dragon;
        dragon.type = type;
        dragon.match3 = match3;
        GameObject body = Sprite("DragonBody", go, at + new Vector3(0f, 0f, -0.5f), new Vector3(6f, 6f, 6f));
        M3AnimTexture bodyAnim = Add<M3AnimTexture>(body);
        bodyAnim.cols = M3Pet.PetType.Dragon == type ? 4 : 1;     // the other pets' art is a still picture
        bodyAnim.framesPerSecond = 8f;
        dragon.levelDisplay = Sprite("LevelDisplay", go, at + new Vector3(20f, 25f, -1f), new Vector3(2f, 2f, 2f));
        // the thermometer: the fill sinks by its height (levels to go times its z scale)
        dragon.bottom = Sprite("ThermometerBottom", go, at + new Vector3(-30f, -25f, -1f), new Vector3(1f, 1f, 1f));
        // The fill is centred 15 units up with z scale 8, which makes it 80 units tall. It spans
        // -25 to 55, from the bottom piece's height to the top piece's.
        dragon.fill = Sprite("ThermometerFill", go, at + new Vector3(-30f, 15f, -0.8f), new Vector3(1f, 1f, 8f));
        dragon.top = Sprite("ThermometerTop", go, at + new Vector3(-30f, 55f, -1f), new Vector3(1f, 1f, 1f));
        dragon.full = Sprite("FullEffect", go, at + new Vector3(0f, 0f, -2f), new Vector3(7f, 7f, 7f), false);
        dragon.destroyEffect = Effect("FX_dragonfire", 0.6f);
        // Host.Show prints the pet's fill against this levelScore of 3. Matches of three to seven
        // tiles score 1 to 5.
        dragon.levelScore = 3;
        dragon.match3Score = 1;
        dragon.match4Score = 2;
        dragon.match5Score = 3;
        dragon.match6Score = 4;
        dragon.match7Score = 5;
        dragon.levelSound = Sfx("dragonLevel");
        dragon.fullSound = Sfx("dragonFull");
        dragon.useLevel1Sound = Sfx("dragonfire1");
        dragon.useLevel5Sound = Sfx("dragonfire5");
        dragon.useLevel10Sound = Sfx("dragonfire10");
    }

    void BuildHeartMeter()
    {
        // The meter stands at the bottom right, level with the pets.
        Vector3 at = new Vector3(200f, -335f, -5f);
        GameObject go = Sprite("HeartMeter", match3Root, at, Vector3.one);
        // The pet's scale is one, so the collider's 40 by 100 are units. They match the 100-unit
        // bar built below, which is the area Host.DragHeartMeter's drag starts from.
        Add<BoxCollider>(go).size = new Vector3(40f, 100f, 1f);
        Add<MouseLike>(go);
        heartMeter = Add<M3HeartMeter>(go);
        heartMeter.match3 = match3;
        match3.heartMeter = heartMeter;
        // the bar is 10 units times its z scale tall, and sinks as hearts are missing
        heartMeter.bar = Sprite("Bar", go, at + new Vector3(0f, 0f, -0.5f), new Vector3(3f, 1f, 10f));
        heartMeter.top = Sprite("Top", go, at + new Vector3(0f, 55f, -1f), new Vector3(4f, 1f, 1f));
        heartMeter.barEffect = Sprite("BarEffect", go, at + new Vector3(0f, 0f, -1f), new Vector3(4f, 10f, 10f), false);
        heartMeter.heartFillEffect = m_heartFillEffect;
        heartMeter.fullSound = Sfx("heartsFull");
        heartMeter.heartToCustomers = Sfx("heartsToCustomers");
    }

    // ---- back tiles ----

    void BuildBackTiles()
    {
        GameObject holder = Obj("BackTiles", match3Root);
        // As with the tiles, backTiles is indexed by the enum's value, and the loop casts 0 to
        // count-1, so the enum must run from 0 without gaps.
        int count = Enum.GetNames(typeof(M3BackTile.BackTileType)).Length;
        backTiles = new M3BackTile[count];
        for (int i = 0; i < count; i++)
        {
            M3BackTile.BackTileType type = (M3BackTile.BackTileType)i;
            // behind the tiles (z 1): Match3 copies it under each cell at this depth
            GameObject go = Sprite("BackTile" + type, holder, new Vector3(0f, 0f, 1f), new Vector3(CellWidth / 10f, CellHeight / 10f, CellHeight / 10f));
            Add<BoxCollider>(go).size = new Vector3(10f, 10f, 1f);
            // marking flips it over in 8 frames
            M3AnimTexture anim = Add<M3AnimTexture>(go);
            // 2 rows by 4 columns make the 8 frames. At 20 frames a second one flip lasts 0.4 s
            // and stops on its last frame.
            anim.rows = 2;
            anim.cols = 4;
            anim.framesPerSecond = 20f;
            anim.stopAtEnd = true;
            M3BackTile tile;
            switch (type)
            {
                case M3BackTile.BackTileType.Heart:
                    tile = Add<M3HeartTile>(go);
                    break;
                case M3BackTile.BackTileType.Star:
                    tile = Add<M3StarTile>(go);
                    break;
                case M3BackTile.BackTileType.Snowflake:
                    M3SnowTile snow = Add<M3SnowTile>(go);
                    snow.shop = shop;
                    snow.duration = 30f;
                    tile = snow;
                    break;
                default:
                    // Every back tile type other than Heart, Star and Snowflake becomes a bonus
                    // tile.
                    M3BonusTile bonus = Add<M3BonusTile>(go);
                    bonus.bonusAmounts = BonusAmounts(type);
                    // The textures run parallel to the amounts. For X2 the amounts are 2000 and
                    // 4000, with textures bonus2000 and bonus4000.
                    bonus.bonusTextures = new Texture[bonus.bonusAmounts.Length];
                    for (int b = 0; b < bonus.bonusAmounts.Length; b++)
                        bonus.bonusTextures[b] = Blank("bonus" + bonus.bonusAmounts[b]);
                    tile = bonus;
                    break;
            }
            tile.type = type;
            backTiles[i] = tile;
        }
    }

    /// <summary>
    /// Each call returns a new array. NormalDarkBrown, X2, X3 and the two pictures have their own
    /// amounts, and every other type gets 750, 1500 and 3000.
    /// </summary>
    static int[] BonusAmounts(M3BackTile.BackTileType type)
    {
        switch (type)
        {
            case M3BackTile.BackTileType.NormalDarkBrown:
                return new int[] { 500, 1000, 2000 };
            case M3BackTile.BackTileType.X2:
                return new int[] { 2000, 4000 };
            case M3BackTile.BackTileType.X3:
                return new int[] { 3000, 6000 };
            case M3BackTile.BackTileType.PictureFlowers:
            case M3BackTile.BackTileType.PictureAnnie:
                return new int[] { 1000, 2500, 5000 };
            default:
                return new int[] { 750, 1500, 3000 };
        }
    }

    // ---- popups and help ----

    void BuildPopups()
    {
        // the template the popups are copied from: hidden, its M3Suicide off
        GameObject go = Sprite("Popup", match3Root, BoardCentre + new Vector3(0f, 0f, -4f), new Vector3(12f, 3f, 3f), false);
        Add<BoxCollider>(go).size = new Vector3(10f, 10f, 1f);
        Add<M3Suicide>(go).enabled = false;
        popups = Add<M3Popups>(go);
        popups.match3 = match3;
    }

    void BuildHelpOverlay()
    {
        GameObject go = Obj("HelpOverlay", match3Root);
        helpOverlay = Add<HelpOverlayManager>(go);
        helpOverlay.match3 = match3;
        // the masks darken all but what a tutorial points at; the manager places them
        helpOverlay.helpMaskHowToPlay = Sprite("HelpMaskHowToPlay", go, Vector3.zero, new Vector3(48f, 80f, 80f));
        helpOverlay.helpMaskDragonfire = Sprite("HelpMaskDragonfire", go, Vector3.zero, new Vector3(48f, 80f, 80f));
        helpOverlay.helpMaskHearts = Sprite("HelpMaskHearts", go, Vector3.zero, new Vector3(48f, 80f, 80f));
        helpOverlay.helpMaskSpecialItems = Sprite("HelpMaskSpecialItems", go, Vector3.zero, new Vector3(48f, 80f, 80f));
        helpOverlay.helpMaskCustomers = Sprite("HelpMaskCustomers", go, Vector3.zero, new Vector3(48f, 80f, 80f));
        helpOverlay.arrowRoot = Obj("ArrowRoot", go);
        helpOverlay.arrow = Sprite("Arrow", helpOverlay.arrowRoot, Vector3.zero, new Vector3(4f, 4f, 4f));
        helpOverlay.textRoot = Obj("TextRoot", go);
        // The text background's scale makes it 292 by 215 units.
        helpOverlay.textBackground = Sprite("TextBackground", helpOverlay.textRoot, new Vector3(0f, 0f, 1f), new Vector3(29.2f, 21.5f, 29.2f));
        helpOverlay.textBody = LabelAt("HelpText", helpOverlay.textRoot, Vector3.zero);
        // tapping the text dismisses the tutorial
        GameObject dismiss = Button("HelpDismiss", helpOverlay.textRoot, go, "DismissTutorial");
        // Button does not scale its object, so this collider's size is in units, set to match the
        // background's 292 by 215.
        dismiss.GetComponent<BoxCollider>().size = new Vector3(292f, 215f, 1f);
        helpOverlay.textDismiss = dismiss;
    }
}
