/*
 * Runs a match-three board as a Unity component. It builds a rows-by-cols grid of GridSpace cells,
 * fills it with weighted random tile types, turns drags and taps into swaps or activations, and
 * settles the board by finding runs of three or more, removing them, dropping survivors and
 * refilling from spawn points above each column. Update drives everything: it ticks every cell,
 * waits until nothing animates, then undoes a swap that made no match, clears matches and
 * cascades, or locks the board when no move remains. A locked board is freed by shaking the device
 * or stirring with the pointer; either one destroys every tile and forces a refill that has a
 * move. Start, continuation from saved prefs and game end go through Setup, RestoreGame and
 * EndGame, and progress is broadcast through static events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Match3 : MonoBehaviour, MouseLikeObject
{
    /// <summary>
    /// Board lifecycle. NotSetup and Empty make Update return early. Stable accepts input. Locked
    /// means no move was found or a story board is being cleared. Falling covers drops and refills.
    /// Moving is a swap waiting for its match check. Restoring is that swap being undone after it
    /// matched nothing.
    /// </summary>
    public enum Match3State
    {
        NotSetup = 0,
        Empty,
        Stable,
        Locked,
        Falling,
        Moving,
        Restoring
    }

    /// <summary>
    /// Length of the ring of per-frame shake direction flags. UpdateShake ORs the whole ring, so
    /// the two opposite directions only need to occur within the last 32 samples.
    /// </summary>
    private const int kShakeFlagBufferSize = 32;
    /// <summary>
    /// Samples kept per acceleration axis; avgAccel turns them into a three-sample moving average.
    /// </summary>
    private const int kAccelBufferSize = 3;
    /// <summary>
    /// One bit per direction an averaged axis can pass kShakeThreshold in. A shake is counted when
    /// both bits of one opposing pair appear in the flag ring.
    /// </summary>
    private const int kShakeRight = (1 << 0);
    private const int kShakeLeft = (1 << 1);
    private const int kShakeUp = (1 << 2);
    private const int kShakeDown = (1 << 3);
    private const int kShakeFront = (1 << 4);
    private const int kShakeBack = (1 << 5);
    /// <summary>
    /// Averaged acceleration must go beyond this on an axis to set that axis's direction bit.
    /// UpdateStir also uses it as the size of the outward push on tiles.
    /// </summary>
    private const float kShakeThreshold = 0.3f;
    /// <summary>
    /// Quadrant ids around the stir centre. Adding 1 modulo 4 steps top-left, top-right,
    /// bottom-right, bottom-left, which is clockwise with y pointing up.
    /// </summary>
    private const int kStirQuadrantTopLeft = 0;
    private const int kStirQuadrantTopRight = 1;
    private const int kStirQuadrantBottomRight = 2;
    private const int kStirQuadrantBottomLeft = 3;

    //Your standard numbers
    public int rows;
    /// <summary>
    /// Grid size. Awake divides the board extent by these values, so they must be non-zero and set
    /// before Awake runs.
    /// </summary>
    public int cols;
    /// <summary>
    /// Seconds to move one cell. CalculateAnimationTime scales it by animationScale and multiplies
    /// each further cell's share by moveScale.
    /// </summary>
    public float moveTime;
    public float animationScale = 1.0f;
    public float moveScale = 1.0f;
    /// <summary>
    /// fallStagger adds delay for each successive new tile within a column. fillStagger adds delay
    /// for each column that needed tiles (see FillGrid).
    /// </summary>
    public float fallStagger;
    public float fillStagger;

    //Hint related stuff
    public GameObject h_hint;
    public GameObject v_hint;
    public GameObject s_hint;
    /// <summary>
    /// Added to a hint's z so the hint object draws in front of or behind the tiles.
    /// </summary>
    public float hintZOffset = -1.0f;
    /// <summary>
    /// A hint appears after hintDelay seconds of idle board time, which runs faster by hintModifier
    /// while no hint is shown. It hides hintDuration seconds after it appeared.
    /// </summary>
    public float hintDelay = 5.0f;
    public float hintDuration = 1.0f;
    /// <summary>
    /// Multiplied by 1.25 each time the story timer expires. Setup does not reset it.
    /// </summary>
    public float patienceModifier = 1f;
    public float hintModifier = 1f;

    /// <summary>
    /// Hint object currently on screen, or null. Whether it is null decides how m_hintTime
    /// accumulates and whether the timer counts toward showing or hiding.
    /// </summary>
    private GameObject m_displayedHint = null;

    //Used to store the root of all the game objects
    private GameObject goTileRoot = null;
    /// <summary>
    /// Found by name; falls back to this object when the scene has none.
    /// </summary>
    private GameObject goMatch3Root = null;
    private GameObject goMainMenuManager = null;

    public StoryRequirementsInGame starDialogDropdown;

    /// <summary>
    /// Sum of generation weights of the tile types SelectTile may draw. -1 marks it stale so the
    /// next draw recomputes it. It goes stale when a limited type runs out or PopulateGrid restores
    /// limits.
    /// </summary>
    private int m_totalWeight = -1;
    /// <summary>
    /// Lets SelectTile notice a change of onlyStandardTiles and rebuild the total.
    /// </summary>
    private bool m_totalWeightOnlyStandard;     // whether m_totalWeight counts the standard tiles only

    /// <summary>
    /// Seconds counted toward showing the next hint, or toward hiding the current one.
    /// </summary>
    private float m_hintTime;

    //This unholy variable is here to remember the last type of "match" the game saw
    private int lastMoveMatch;

    /// <summary>
    /// Tile types that can generate and have a customer, rebuilt in Setup. The public property
    /// returns a new array on each read.
    /// </summary>
    private List<TileData> m_activeCustomers = new List<TileData>();
    public TileData[] activeCustomers { get { return m_activeCustomers.ToArray(); } }

    /// <summary>
    /// Seconds left in an animation speed boost. While it runs, animSpeedModifier holds the boosted
    /// multiplier and oldAnimSpeedModifier the value to restore.
    /// </summary>
    public float animSpeedBoostTime;
    public float animSpeedModifier = 1.0f;
    public float oldAnimSpeedModifier = 1.0f;

    /// <summary>
    /// Board edges in world units, set in Awake. World y grows upward, so m_top is above m_bottom,
    /// while row index 0 is the top row.
    /// </summary>
    private float m_left;
    private float m_right;
    private float m_top;
    private float m_bottom;
    /// <summary>
    /// Size of one cell in world units.
    /// </summary>
    private float m_colWidth;
    private float m_rowHeight;

    //These fields store specific game objects
    public GameObject crashDisplay = null;
    /// <summary>
    /// Prefab cloned at each removed match. It must carry an M3Suicide component, because
    /// RemoveMatchedTiles sets its lifetime.
    /// </summary>
    public GameObject matchEffect = null;
    /// <summary>
    /// Indicator moved onto the selected tile.
    /// </summary>
    public GameObject selectDisplay = null;

    //This is your standard infrastructure type stuff
    public PrefHelper prefHelper;
    public M3ScoreKeeper scoreKeeper;
    public M3GoldKeeper goldKeeper;
    public M3CrystalKeeper crystalKeeper;
    public M3HeartMeter heartMeter;
    public M3Customer[] customers;
    public TimerBar timeKeeper;
    public GameObject scoreDisplayRoot;
    public GameObject levelDisplay;
    public GameObject openSign;

    public AudioSource source = null;
    public M3AudioClip match3Sound;
    public M3AudioClip match4Sound;
    public M3AudioClip match5Sound;
    public M3AudioClip match6Sound;
    public M3AudioClip match7Sound;
    public M3AudioClip readySound;
    public M3AudioClip hintSound;
    public M3AudioClip goodMoveSound;
    public M3AudioClip badMoveSound;
    public M3AudioClip lockSound;
    public M3AudioClip unlockSound;
    public float pctCustPayCrystals = 2f;

    //Tutorial Controls
    public bool hintTutorialActive;
    public bool onlyStandardTiles;

    //Datastructures
    private TileData[] m_allTiles;
    /// <summary>
    /// Indexed [row, col] with row 0 at the top. It is null before Setup and again after ResetAll;
    /// GridExists reports which.
    /// </summary>
    private GridSpace[,] m_grid;
    /// <summary>
    /// One spawn point per column, half a row above the top edge. New tiles start there and fall
    /// into place.
    /// </summary>
    private Vector3[] m_origins;

    /// <summary>
    /// Current lifecycle state. Update, input handlers and GetRow/GetCol all branch on it.
    /// </summary>
    private Match3State m_state = Match3State.NotSetup;
    /// <summary>
    /// Set on press and cleared on release. It pairs each release with the press that started it.
    /// </summary>
    private bool m_hasDragStart;
    private Vector2 m_dragStartPoint;
    /// <summary>
    /// Tapped tile waiting for a second tap on a neighbour to form a swap.
    /// </summary>
    private bool m_hasSelectedTile;
    private int m_selectedRow;
    private int m_selectedCol;

    /// <summary>
    /// Swap that Update checks with MoveMadeMatch once all animation stops.
    /// </summary>
    private M3Move m_lastMove;
    /// <summary>
    /// Number of match waves since the board last settled. It is 0 on the first wave after a move.
    /// </summary>
    private int m_chainCount;
    /// <summary>
    /// Set by DestroyTile. It makes the next settled frame drop and refill even when no match was
    /// found, and it blocks input until then.
    /// </summary>
    private bool m_hasDestroyed;
    /// <summary>
    /// Set by UnlockBoard. It makes the next refill repeat until the board has a move.
    /// </summary>
    private bool m_requireMove;
    /// <summary>
    /// True only from Setup until the first frame with no cell animating. While true, Update drives
    /// each cell's back display.
    /// </summary>
    private bool m_fullFill;

    private bool m_bStoryMode = false;
    /// <summary>
    /// Set when the story timer has run out. It stops Update from choosing new customers.
    /// </summary>
    private bool m_bStoryModeEndGame = false;
    /// <summary>
    /// Set by ClearBoard. While the board is Locked in story mode, Update only lets tiles fall
    /// away.
    /// </summary>
    private bool m_bClearBoard = false;

    /// <summary>
    /// Shake unlock state. m_shakeCount counts completed shakes, and the velocities move the tiles
    /// about while the board is locked.
    /// </summary>
    private int m_shakeCount = 0;
    private int m_shakeFlagsIndex = 0;
    private int m_accelIndex = 0;
    private float m_xShakeVel = 0f;
    private float m_yShakeVel = 0f;
    private int[] m_shakeFlags = new int[kShakeFlagBufferSize];
    private float[] m_xAccelBuffer = new float[kAccelBufferSize];
    private float[] m_yAccelBuffer = new float[kAccelBufferSize];
    private float[] m_zAccelBuffer = new float[kAccelBufferSize];

    /// <summary>
    /// Bounding box of recent stir points, shrunk toward its centre over time. Its centre decides
    /// which quadrant the pointer is in.
    /// </summary>
    private Vector2 m_stirTopRight;
    private Vector2 m_stirBottomLeft;
    private bool m_stirClockwise = false;
    private int m_stirLastQuadrant = 0;
    /// <summary>
    /// Consecutive quadrant steps in one rotational direction. -1 means the next point only seeds
    /// the box.
    /// </summary>
    private int m_stirCount = 0;
    private Vector2 m_lastStirPoint = Vector2.zero;

    /// <summary>
    /// Automatic swaps still queued. Update performs one each time the board settles.
    /// </summary>
    private int m_autoMoves = 0;

    /// <summary>
    /// True if any cell was animating since the last settled frame. It limits the ready sound and
    /// GameStable to one per settle.
    /// </summary>
    private bool m_wasAnimating = false;

    #region Events
    /// <summary>
    /// Static events, so handlers are shared by every Match3 instance and stay attached until
    /// removed. Each On method below raises its event only when a handler is attached and passes
    /// this board as the sender.
    /// </summary>
    public static event EventHandler GameSetup;
    public static event EventHandler GameStarted;
    public static event EventHandler GameHintActive;
    public static event EventHandler AddedSpecialTile;
    public static event EventHandler GameHintEnded;
    public static event EventHandler GameContinued;
    public static event EventHandler GameStable;
    public static event EventHandler GameEnded;
    public static event EventHandler TileDestroyed;
    public static event EventHandler MatchMade;
    public static event EventHandler ComboMade;
    public static event EventHandler ChainMade;
    public static event EventHandler ChainEnd;
    public static event EventHandler FlippedBackground;
    protected virtual void OnGameSetup()
    {
        if (GameSetup != null)
        {
            GameSetup(this, new EventArgs());
        }
    }
    protected virtual void OnGameStarted()
    {
        if (GameStarted != null)
        {
            GameStarted(this, new EventArgs());
        }
    }
    protected virtual void OnGameHintActive(HintActiveArgs e)
    {
        if (GameHintActive != null)
        {
            GameHintActive(this, e);
        }
    }
    protected virtual void OnAddedSpecialTile()
    {
        if (AddedSpecialTile != null)
        {
            AddedSpecialTile(this, new EventArgs());
        }
    }
    protected virtual void OnGameHintEnded()
    {
        if (GameHintEnded != null)
        {
            GameHintEnded(this, new EventArgs());
        }
    }
    protected virtual void OnGameContinued()
    {
        if (GameContinued != null)
        {
            GameContinued(this, new EventArgs());
        }
    }
    protected virtual void OnGameStable()
    {
        if (GameStable != null)
        {
            GameStable(this, new EventArgs());
        }
    }
    protected virtual void OnGameEnded(GameEndedArgs e)
    {
        if (GameEnded != null)
        {
            GameEnded(this, e);
        }
    }
    protected virtual void OnTileDestroyed(TileDestroyedArgs e)
    {
        if (TileDestroyed != null)
        {
            TileDestroyed(this, e);
        }
    }
    protected virtual void OnMatchMade(MatchMadeArgs e)
    {
        if (MatchMade != null)
        {
            MatchMade(this, e);
        }
    }
    protected virtual void OnComboMade(ComboMadeArgs e)
    {
        if (ComboMade != null)
        {
            ComboMade(this, e);
        }
    }
    protected virtual void OnChainMade(ChainMadeArgs e)
    {
        if (ChainMade != null)
        {
            ChainMade(this, e);
        }
    }
    protected virtual void OnChainEnd(ChainEndArgs e)
    {
        if (ChainEnd != null)
        {
            ChainEnd(this, e);
        }
    }
    protected virtual void OnFlippedBackground()
    {
        if (FlippedBackground != null)
        {
            FlippedBackground(this, new EventArgs());
        }
    }
    #endregion

    /// <summary>
    /// World-space size of the board, used to turn positions into row and column indices.
    /// </summary>
    public float gameWidth { get { return (m_right - m_left); } }
    public float gameHeight { get { return (m_top - m_bottom); } }

    public M3Pet currPet { get; set; }

    public M3BackTile currBackTile { get; set; }

    public Match3State curState
    {
        get { return m_state; }
    }

    public bool storyMode { get { return m_bStoryMode; } }
    public bool storyModeEndGame { get { return m_bStoryModeEndGame; } }

    /// <summary>
    /// The board spans 10 world units scaled by localScale, with scale.z giving the height.
    /// Example: position x 0, scale.x 0.6 and cols 6 give left -3, right 3 and a column width of 1.
    /// Column 2's origin is then at x -3 + 2 + 0.5 = -0.5.
    /// </summary>
    private void Awake()
    {

        m_left = transform.position.x - 5f * transform.localScale.x;
        m_right = transform.position.x + 5f * transform.localScale.x;
        m_top = transform.position.y + 5f * transform.localScale.z;
        m_bottom = transform.position.y - 5f * transform.localScale.z;
        m_colWidth = (m_right - m_left) / cols;
        m_rowHeight = (m_top - m_bottom) / rows;

        m_origins = new Vector3[cols];
        for (int c = 0; c < cols; c++)
        {
            m_origins[c].x = m_left + (c * (m_right - m_left) / cols) + (0.5f * m_colWidth);
            // The spawn point is half a row above the top edge, one full row above row 0's centre.
            m_origins[c].y = m_top + (0.5f * m_rowHeight);
            m_origins[c].z = transform.position.z;
        }


        // Created here so every cell and tile belongs to this board's hierarchy.
        goTileRoot = new GameObject("TileRoot");
        goTileRoot.transform.parent = gameObject.transform;

        goMatch3Root = GameObject.Find("Match3Root");
        if (goMatch3Root == null)
        {
            goMatch3Root = gameObject;
        }

        goMainMenuManager = GameObject.Find("MainMenuManager");
    }

    /// <summary>
    /// True between Setup and ResetAll. StartNewGame and ContinueGame use it to decide whether to
    /// tear down or rebuild.
    /// </summary>
    public bool GridExists()
    {
        return (null != m_grid);
    }

    /// <summary>
    /// Resets per-game state, sets up the displays for the mode, picks the active pet and back tile
    /// from prefs, builds empty grid cells and prepares every tile type. It creates no tile
    /// objects; PopulateGrid or RestoreGame assigns types, and FillGrid then instantiates them.
    /// </summary>
    private void Setup(bool bStoryMode)
    {
        m_bStoryMode = bStoryMode;
        m_bStoryModeEndGame = false;
        m_bClearBoard = false;
        onlyStandardTiles = false;
        m_state = Match3State.Empty;
        m_fullFill = true;

        // -1 forces SelectTile to rebuild the weight total from the canGenerate and limit values
        // set below.
        m_totalWeight = -1;
        m_autoMoves = 0;

        scoreKeeper.score = 0;
        scoreKeeper.UpdateScore();

        // The timer bar is shown only in story mode.
        timeKeeper.gameObject.SetActiveRecursively(bStoryMode);

        Vector3 vScoreDisplayOffset = Vector3.zero;
        if (bStoryMode)
        {
            vScoreDisplayOffset.y = 20.0f;
            levelDisplay.active = true;
            levelDisplay.GetComponent<UILabel>().text = "Lvl " + (StoryLevelItem.selectedLevel + 1);

            // heartmeter should only be 4 in the story mode
            heartMeter.numberToFill = 4;
        }
        else
        {
            levelDisplay.active = false;
            openSign.active = false;
            heartMeter.numberToFill = 8;
        }
        scoreDisplayRoot.transform.localPosition = vScoreDisplayOffset;


        M3Popups[] popups = FindObjectsOfType(typeof(M3Popups)) as M3Popups[];
        foreach (M3Popups popup in popups)
        {
            popup.Setup();
        }

        // Every pet is cleaned up. Only the one whose type number equals the stored active pet is
        // set up and made currPet. If none matches, currPet keeps whatever it held before.
        M3Pet[] pets = FindObjectsOfType(typeof(M3Pet)) as M3Pet[];
        int nPetType = prefHelper.storeActivePet;
        foreach (M3Pet pet in pets)
        {
            pet.Cleanup();

            if ((int)pet.type == nPetType)
            {
                pet.selected = true;
                pet.Setup();
                currPet = pet;
            }
            else
            {
                pet.selected = false;
            }
        }

        // Same selection rule for back tiles. The chosen one is handed to every GridSpace built
        // below.
        M3BackTile[] backTiles = FindObjectsOfType(typeof(M3BackTile)) as M3BackTile[];
        int nBackTileType = prefHelper.storeActiveBackgroundTile;
        foreach (M3BackTile backTile in backTiles)
        {
            if ((int)backTile.type == nBackTileType)
            {
                backTile.selected = true;
                currBackTile = backTile;
            }
            else
            {
                backTile.selected = false;
            }
        }

        //Set up the game to a state where it can begin initialization
        m_grid = new GridSpace[rows, cols];
        // Row centres step down from the top: row r sits at m_top - (r + 0.5) * rowHeight.
        for (int r = 0; r < rows; r++)
        {
            float rowPos = m_top + (r * (m_bottom - m_top) / rows) - (0.5f * m_rowHeight);
            for (int c = 0; c < cols; c++)
            {
                Vector3 origin = m_origins[c];
                origin.y = rowPos;
                GridSpace gridSpace = new GridSpace(origin, currBackTile, goTileRoot);
                m_grid[r, c] = gridSpace;

            }
        }

        // Every TileData in the scene becomes a tile type. StartNewGame waits a frame after
        // ResetAll so the destroyed tile clones are not caught here. The prefs arrays are indexed
        // by each type's enum value and must cover all of them.
        m_allTiles = FindObjectsOfType(typeof(TileData)) as TileData[];
        bool[] activeTiles = prefHelper.storeActiveTiles;
        int[] purchasedTiles = prefHelper.storePurchasedTiles;
        m_activeCustomers.Clear();
        foreach (TileData tileType in m_allTiles)
        {
            if (activeTiles[(int)tileType.type])
            {
                tileType.canGenerate = true;
            }
            else
            {
                tileType.canGenerate = false;
            }
            tileType.selected = false;
            // A type's limit starts at its purchased count. Matches and activations of limited
            // types count it down in DestroyTile.
            tileType.limit = purchasedTiles[(int)tileType.type];
            tileType.Setup(this);

            if (null != tileType.customer && tileType.canGenerate)
            {
                m_activeCustomers.Add(tileType);
            }
        }
        animSpeedBoostTime = 0.0f;
        oldAnimSpeedModifier = 1.0f;
        // Customers start at level 0 for a new game; RestoreGame sets the saved level instead.
        M3Customer.SetLevel(this, 0);

        OnGameSetup();
    }

    /// <summary>
    /// Tears down the current board. It clears the back tiles and destroys every tile through
    /// UnlockBoard, which also leaves the state Stable and m_requireMove set. It then drops the
    /// grid and resets the shop, back tile and customers.
    /// </summary>
    public void ResetAll()
    {
        if (null != m_grid)
        {
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    m_grid[r, c].ClearBacktile();
                }
            }
            UnlockBoard(false);
            m_grid = null;
        }
        scoreKeeper.shop.Cleanup();
        if (null != currBackTile)
        {
            currBackTile.Cleanup();
        }

        foreach (M3Customer customer in customers)
        {
            customer.ResetCustomer();
        }
    }

    /// <summary>
    /// Coroutine, so it must be started with StartCoroutine. The save flag is cleared first, so a
    /// new game replaces any stored one.
    /// </summary>
    public IEnumerator StartNewGame(bool bStoryMode)
    {
        prefHelper.saveExists = false;
        if (GridExists())
        {
            ResetAll();
            m_state = Match3State.NotSetup;
            // Unity defers Destroy to the end of the frame. Waiting one frame keeps the old tile
            // clones out of Setup's FindObjectsOfType scan.
            yield return null;
        }
        openSign.active = false;
        Setup(bStoryMode);
        // Assigns types to every cell. It avoids ready-made matches where five rerolls allow and
        // repeats until a move exists. FillGrid then creates the objects.
        PopulateGrid(true, true);
        if (bStoryMode)
        {
            MapScreen.lastLevelIndex = StoryLevelItem.selectedLevel;
            starDialogDropdown.Setup(this);

            //really hacky way to hide customers heart until customer finished
            GameObject.Find("FX_heart_fill_customers").SetActiveRecursively(false);
            BeginStoryMode();
        }
        else
        {
            MapScreen.lastLevelIndex = 0;
            starDialogDropdown.gameObject.SetActiveRecursively(false);
            FillGrid();
            OnGameStarted();
        }
    }

    //this method is called if the story mode is not set to custom levels mode
    private void BeginStoryMode()
    {
        // Creates the tile objects, starts the countdown and subscribes to the timer's static
        // expiry event. EndGame or the handler itself removes that subscription.
        FillGrid();
        timeKeeper.activeTimer = true;
        TimerBar.TimerExpired += OnStoryModeTimerExpired;

        openSign.active = true;
        openSign.GetComponent<Animation>().Play("opensign_in");

        OnGameStarted();
    }

    /// <summary>
    /// Resumes a saved game. When no grid exists, Setup builds empty cells, RestoreGame copies the
    /// saved types and marks into them, and FillGrid creates a tile for every restored type, since
    /// no cell has a tile object yet. An existing grid is kept as it is.
    /// </summary>
    public void ContinueGame(bool bStoryMode)
    {
        if (bStoryMode)
            StoryLevelItem.SetNextLevel(prefHelper.currentStoryLevel);     // the level saved, not the one the map shows since
        if (false == GridExists())
        {
            Setup(bStoryMode);
            RestoreGame();
            FillGrid();
        }

        if (bStoryMode)
        {
            starDialogDropdown.Setup(this);

            // Story mode resubscribes the expiry handler and restores the timer values. A saved
            // time of zero or less resumes straight into the end-game phase.
            TimerBar.TimerExpired += OnStoryModeTimerExpired;
            timeKeeper.gameObject.SetActiveRecursively(true);
            timeKeeper.SetupValues(prefHelper.saveStoryTimerMax, prefHelper.saveStoryTimerRed, prefHelper.saveStoryTimerCur);
            timeKeeper.SetCurrentTime(prefHelper.saveStoryTimerCur);
            timeKeeper.activeTimer = true;
            m_bStoryModeEndGame = (prefHelper.saveStoryTimerCur <= 0f);
            M3Customer.RestoreCustomersServed(prefHelper.currentStoryCustomersServed);
        }
        else
        {
            starDialogDropdown.gameObject.SetActiveRecursively(false);
        }

        // Repeats Setup's mode-specific display settings, but reads the level number from the
        // saved story level.
        Vector3 vScoreDisplayOffset = Vector3.zero;
        if (bStoryMode)
        {
            vScoreDisplayOffset.y = 20.0f;
            levelDisplay.active = true;
            levelDisplay.GetComponent<UILabel>().text = "Lvl " + (prefHelper.currentStoryLevel + 1);

            // heartmeter should only be 4 in the story mode
            heartMeter.numberToFill = 4;
        }
        else
        {
            levelDisplay.active = false;
            openSign.active = false;
            heartMeter.numberToFill = 8;
        }
        scoreDisplayRoot.transform.localPosition = vScoreDisplayOffset;

        OnGameContinued();
    }

    /// <summary>
    /// Per-frame driver, and its order matters. Cells are ticked before the animation check. A swap
    /// is judged only when nothing moves. Clearing, dropping and refilling happen in one frame, so
    /// the following frames animate the result.
    /// </summary>
    private void Update()
    {
        //Adjust orientation to portrait
        if ((int)Screen.orientation != (int)Input.deviceOrientation)
        {
            // Only portrait device orientations are applied. The device orientation's integer
            // value is reused as a screen orientation.
            if (DeviceOrientation.Portrait == Input.deviceOrientation || DeviceOrientation.PortraitUpsideDown == Input.deviceOrientation)
                Screen.orientation = (ScreenOrientation)Input.deviceOrientation;
        }

        // No grid or no tiles yet, so there is nothing to tick.
        if (Match3State.NotSetup == m_state || Match3State.Empty == m_state)
        {
            return;
        }

        // Editor-only shortcut that ends the game as finished.
        if (Application.isEditor && Input.GetKeyUp(KeyCode.E))
        {
            EndGame(true);
            return;
        }

        // When the boost runs out, the multiplier saved by AccelerateAnimationRate comes back.
        if (0f < animSpeedBoostTime)
        {
            animSpeedBoostTime -= Time.deltaTime;
            if (animSpeedBoostTime <= 0f)
            {
                animSpeedModifier = oldAnimSpeedModifier;
                Debug.Log("resetting animation time");
            }
        }

        // While a story board is being cleared, tiles only fall away. Shake, hints and matching
        // are skipped.
        if (m_bClearBoard && storyMode && Match3State.Locked == m_state)
        {
            UpdateClearingBoard();
            return;
        }

        // Runs in every active state so the acceleration ring stays current. It moves tiles only
        // when the board is Locked.
        UpdateShake();

        if (Match3State.Locked == m_state)
        {
            return;
        }

        bool bIsMoving = (Match3State.Moving == m_state);
        bool bShouldFlipBackground = true;
        bool bIsAnimating = false;
        // Ticks each cell and gathers two facts: whether any cell is still animating, and whether
        // every cell is marked.
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                GridSpace gridSpace = m_grid[r, c];
                gridSpace.Update(this);
                if (gridSpace.IsAnimating)
                {
                    bIsAnimating = true;
                }
                if (!gridSpace.IsMarked)
                {
                    bShouldFlipBackground = false;
                }
                if (m_fullFill)
                {
                    // During the first fill each cell's back follows the point-mirrored cell's
                    // IsClose. For example, in a 6 by 6 grid cell (0,0) reads cell (5,5).
                    gridSpace.ShowBack(m_grid[rows - r - 1, cols - c - 1].IsClose);
                }
            }
        }
        // Runs before the animating check so a shown hint hides as soon as tiles move.
        UpdateHint(bIsAnimating);

        if (bIsAnimating)
        {
            m_wasAnimating = true;
            return;
        }

        //Reset after the first frame out of animating
        m_fullFill = false;

        // Every cell is marked. The back tile processes them all, then the marks are cleared so
        // the next round starts empty.
        if (bShouldFlipBackground)
        {
            currBackTile.ProcessAllMarked(this);
            OnFlippedBackground();
            foreach (GridSpace gridSpace in m_grid)
            {
                gridSpace.UnMark(true);
            }
        }

        // A swap that matched nothing is swapped back. The Restoring state then waits out that
        // animation and is not checked again, so the revert cannot repeat.
        if (Match3State.Moving == m_state && !MoveMadeMatch(m_lastMove))
        {
            SwitchTiles(m_lastMove);
            m_state = Match3State.Restoring;
            PlaySound(badMoveSound);
            return;
        }

        //Play animations
        if (bIsMoving)
        {
            // bIsMoving was read before the revert check, so reaching here with it true means the
            // swap made a match.
            PlaySound(goodMoveSound);
        }

        //Select customers
        if (m_bStoryMode && !m_bStoryModeEndGame)
        {
            // Fills at most one empty customer slot per frame.
            foreach (M3Customer customer in customers)
            {
                if (null == customer.selected)
                {
                    customer.StoryModeSelectCustomer();
                    break;
                }
            }
        }

        int nLongestMatch = 0;
        // FindMatches marks the matched cells and reports the longest run, which picks the sound.
        // One run of 5 plays match5Sound; a run of 3 together with a run of 4 plays match4Sound.
        int matches = FindMatches(ref nLongestMatch);
        if (0 != matches || m_hasDestroyed)
        {
            // found a match
            if (0 != matches)
            {
                if (3 >= nLongestMatch) //Match3 check
                {
                    PlaySound(match3Sound);
                }
                else if (4 == nLongestMatch) //Match4 check
                {
                    PlaySound(match4Sound);
                }
                else if (5 == nLongestMatch) //Match5 check
                {
                    PlaySound(match5Sound);
                }
                else if (6 == nLongestMatch) //Match6 check
                {
                    PlaySound(match6Sound);
                }
                else if (7 <= nLongestMatch) //Match7 and above check
                {
                    PlaySound(match7Sound);
                }
                // ChainMade fires only for cascades, because m_chainCount is 0 on the first wave
                // after a move. ComboMade fires when one wave holds two or more runs, such as an L
                // shape.
                if (m_chainCount > 0)
                {
                    OnChainMade(new ChainMadeArgs(m_chainCount));
                }
                if (matches > 1)
                {
                    OnComboMade(new ComboMadeArgs(matches, m_chainCount));
                }
                RemoveMatchedTiles();
                m_chainCount++;
            }
            // Also reached when a tile was destroyed without a match, by activation or unlock.
            // Survivors drop, empty cells get types, FillGrid spawns them, and m_requireMove
            // applies to this one refill only.
            m_state = Match3State.Falling;
            m_hasDestroyed = false;
            DropTiles();
            PopulateGrid(false, m_requireMove);
            FillGrid();
            m_requireMove = false;
        }
        else if (HasMove(null, true))
        {
            // there is a possible move
            if (2 <= m_chainCount)
            {
                // The board has settled with a move available. ChainEnd reports cascades of two or
                // more waves before the counter resets.
                OnChainEnd(new ChainEndArgs(m_chainCount));
            }
            m_chainCount = 0;
            m_state = Match3State.Stable;
            // HasMove is asked without click-tap tiles, so an automatic move is always a random
            // swap. If SwitchTiles refuses it or no swap exists, the rest of the queue is dropped.
            if (0 < m_autoMoves)
            {
                M3Move automove = new M3Move();
                if (HasMove(automove, false))
                {
                    if (SwitchTiles(automove))
                    {
                        m_state = Match3State.Moving;
                        m_lastMove = automove;
                        m_autoMoves--;
                    }
                    else
                    {
                        Debug.Log("Failed to perform automatic move");
                        m_autoMoves = 0;
                    }
                }
                else
                {
                    m_autoMoves = 0;
                }
            }
            // Fires only on the first stable frame after movement. An automatic move leaves the
            // state Moving and skips it.
            if (m_wasAnimating && Match3State.Stable == m_state)
            {
                PlaySound(readySound);
                OnGameStable();
            }
        }
        else
        {
            // there are no possible moves
            m_autoMoves = 0;
            // No move exists. The board locks, shows the crash display and resets shake and stir
            // tracking so only fresh effort counts toward unlocking.
            m_chainCount = 0;
            ClearSelection();
            m_state = Match3State.Locked;
            crashDisplay.renderer.enabled = true;
            ResetShake();
            ResetStirCount();
            PlaySound(lockSound);
        }

        // Cleared on every settled frame so the next settle can be detected.
        m_wasAnimating = false;
    }

    /// <summary>
    /// Bounds-checked cell lookup; out-of-range indices give null.
    /// </summary>
    public GridSpace GetGridSpace(int row, int col)
    {
        if (0 <= row && row < rows && 0 <= col && col < cols)
        {
            return m_grid[row, col];
        }
        return null;
    }

    /// <summary>
    /// Destroys a cell's tile object and empties the cell. It returns false for out-of-range or
    /// empty cells. Only activations and matches use up a limited type, and a limit reaching zero
    /// marks the weight total stale so SelectTile stops drawing that type. TileDestroyed fires
    /// before the object is destroyed, so handlers still see the cell's type and tile.
    /// </summary>
    public bool DestroyTile(int row, int col, TileDestroyedArgs.DestroyType destroyType)
    {
        if (0 <= row && row < rows && 0 <= col && col < cols)
        {
            GridSpace gridSpace = m_grid[row, col];
            if (null != gridSpace.Tile)
            {
                if (TileDestroyedArgs.DestroyType.Activated == destroyType || TileDestroyedArgs.DestroyType.Matched == destroyType)
                {
                    TileData tileType = gridSpace.TileType;
                    if (tileType.limited)
                    {
                        tileType.limit--;
                        if (0 >= tileType.limit)
                        {
                            m_totalWeight = -1;
                            tileType.limit = 0;
                        }
                    }
                }
                m_hasDestroyed = true;
                OnTileDestroyed(new TileDestroyedArgs(row, col, gridSpace.TileType, gridSpace, destroyType));

                Destroy(gridSpace.Tile);
                gridSpace.Clear();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds to the queue of automatic swaps; see the settle branch in Update.
    /// </summary>
    public void MakeMoves(int numMoves)
    {
        m_autoMoves += numMoves;
    }

    /// <summary>
    /// A boost already running is only extended; its multiplier does not stack. Example: with
    /// modifier 1, calling (3, 2) runs at 2 for 3 seconds. A call of (2, 4) during that time makes
    /// it 5 seconds, still at 2.
    /// </summary>
    public void AccelerateAnimationRate(float timeAmount, float multiplier)
    {
        if (0.0f >= animSpeedBoostTime)
        {
            animSpeedBoostTime = timeAmount;
            oldAnimSpeedModifier = animSpeedModifier;
            animSpeedModifier *= multiplier;
        }
        else
        {
            animSpeedBoostTime += timeAmount;
        }
    }

    /// <summary>
    /// Ends the session. With gameOver true the game is finished: analytics are sent, story mode
    /// shows its summary, this game's gold and crystals move into the stored totals, and remaining
    /// tile limits are saved. With false the save flag stays set so ContinueGame can resume. Prefs
    /// are written and the main menu manager, if present, is told in both cases.
    /// </summary>
    public void EndGame(bool gameOver)
    {
        OnGameEnded(new GameEndedArgs(gameOver));
        // The static timer event would otherwise keep this handler into the next game.
        TimerBar.TimerExpired -= OnStoryModeTimerExpired;

        if (gameOver)
        {
            Dictionary<string, string> flurryParams = new Dictionary<string, string>();
            flurryParams.Add("Level Reached", M3Customer.levelsComplete.ToString());
            flurryParams.Add("Pet Used", (-1 == prefHelper.storeActivePet ? "None" : ((M3Pet.PetType)prefHelper.storeActivePet).ToString()));
            flurryParams.Add("Back Tile Used", (-1 == prefHelper.storeActiveBackgroundTile ? "None" : ((M3BackTile.BackTileType)prefHelper.storeActiveBackgroundTile).ToString()));
            int specialTilesUsed = 0;
            int goldBottlesUsed = 0;
            int nonDefaultCustomerTilesUsed = 0;
            // Among generating, limited types, counts customer tiles other than the six basic
            // bottles, and special tiles without a customer. Gold bottles are counted as a subset
            // of the special tiles.
            foreach (TileData tileType in m_allTiles)
            {
                if (tileType.canGenerate && tileType.limited)
                {
                    if (null != tileType.customer)
                    {
                        if (TileData.TileType.BottleBlue != tileType.type
                          && TileData.TileType.BottleGreen != tileType.type
                          && TileData.TileType.BottlePurple != tileType.type
                          && TileData.TileType.BottleRed != tileType.type
                          && TileData.TileType.BottleWhite != tileType.type
                          && TileData.TileType.BottleYellow != tileType.type)
                        {
                            nonDefaultCustomerTilesUsed++;
                        }
                    }
                    else
                    {
                        specialTilesUsed++;
                        if (tileType is M3GoldBottle)
                        {
                            goldBottlesUsed++;
                        }
                    }
                }
            }
            flurryParams.Add("Num Non-Default Customer Tiles Used", nonDefaultCustomerTilesUsed.ToString());
            flurryParams.Add("Num Special Tiles Used", specialTilesUsed.ToString());
            flurryParams.Add("Num Gold Bottles Used", goldBottlesUsed.ToString());
            FlurryManager.ReportEvent("Game Over", flurryParams);
            ReportSpecialTilesUsed();
            goldKeeper.ReportGoldEarned();
            crystalKeeper.ReportCrystalsEarned();
            scoreKeeper.ReportScoreEarned();

            //Handle popping up the story ending popup
            if (storyMode)
            {
                MapScreen.StoryModeGameOver(this, prefHelper.saveGold, prefHelper.saveCrystals, M3Customer.customersServedLastGame);
            }

            // Gold and crystals earned this game are added to the stored totals.
            prefHelper.storeGold += prefHelper.saveGold;
            prefHelper.storeCrystals += prefHelper.saveCrystals;
            // create the arrays to write and write into them
            int[] boardLimits = new int[System.Enum.GetNames(typeof(TileData.TileType)).Length];
            foreach (TileData tileType in m_allTiles)
            {
                boardLimits[(int)tileType.type] = Mathf.Max(tileType.limit, 0);
            }
            // make sure to not lose the non-recylable ones
            boardLimits[(int)TileData.TileType.BottleFarmer] = prefHelper.storePurchasedTiles[(int)TileData.TileType.BottleFarmer];
            boardLimits[(int)TileData.TileType.BottleSquire] = prefHelper.storePurchasedTiles[(int)TileData.TileType.BottleSquire];
            boardLimits[(int)TileData.TileType.BottleBigfoot] = prefHelper.storePurchasedTiles[(int)TileData.TileType.BottleBigfoot];
            // Replaces the purchased counts, so limited tiles consumed this game are gone next
            // game, apart from the three bottles restored above.
            prefHelper.storePurchasedTiles = boardLimits;
        }
        // Only an unfinished game leaves a save behind to continue.
        prefHelper.saveExists = !gameOver;
        prefHelper.WritePrefs();
        if (goMainMenuManager)
        {
            goMainMenuManager.GetComponent<MainMenuManager>().Match3Ended(gameOver, scoreKeeper.score);
        }
    }

    /// <summary>
    /// Reports which special tile types were switched on for this game, one flag per type.
    /// </summary>
    private void ReportSpecialTilesUsed()
    {
        Dictionary<string, string> flurryParams = new Dictionary<string, string>();
        flurryParams.Add("Heart Used", prefHelper.storeActiveTiles[(int)TileData.TileType.Heart].ToString());
        flurryParams.Add("Silver Heart Used", prefHelper.storeActiveTiles[(int)TileData.TileType.HeartSilver].ToString());
        flurryParams.Add("Gold Heart Used", prefHelper.storeActiveTiles[(int)TileData.TileType.HeartGold].ToString());
        flurryParams.Add("Snowflake Used", prefHelper.storeActiveTiles[(int)TileData.TileType.Snowflake].ToString());
        flurryParams.Add("Candy Used", prefHelper.storeActiveTiles[(int)TileData.TileType.Candy].ToString());
        flurryParams.Add("Star Used", prefHelper.storeActiveTiles[(int)TileData.TileType.Star].ToString());
        flurryParams.Add("X2 Used", prefHelper.storeActiveTiles[(int)TileData.TileType.X2].ToString());
        flurryParams.Add("X3 Used", prefHelper.storeActiveTiles[(int)TileData.TileType.X3].ToString());
        FlurryManager.ReportEvent("Game Over (Special Tiles Used)", flurryParams);
    }

    /// <summary>
    /// Loads a saved board into the empty grid built by Setup. Types are looked up by enum value,
    /// so every saved id must be below the number of types found. The board save is flattened row
    /// by row: with 6 columns, cell (2, 3) is entry 2 * 6 + 3 = 15.
    /// </summary>
    private void RestoreGame()
    {
        TileData[] tileTypes = new TileData[m_allTiles.Length];
        foreach (TileData tileType in m_allTiles)
        {
            tileTypes[(int)tileType.type] = tileType;
        }
        int[] boardTiles = prefHelper.saveBoardTiles;
        bool[] boardMarks = prefHelper.saveBoardMarks;
        for (int boardR = 0; boardR < rows; boardR++)
        {
            for (int boardC = 0; boardC < cols; boardC++)
            {
                int boardI = (boardR * cols) + boardC;
                int typeID = boardTiles[boardI];
                m_grid[boardR, boardC].TileType = tileTypes[typeID];
                if (boardMarks[boardI])
                {
                    m_grid[boardR, boardC].MarkFast();
                }
            }
        }
        // Customer arrays are parallel and indexed by customer slot.
        int[] customerTypes = prefHelper.saveCustTypes;
        int[] customerTilesCollected = prefHelper.saveCustCollectedTiles;
        int[] customerTilesToCollect = prefHelper.saveCustTilesToCollect;
        float[] customerPatience = prefHelper.saveCustPatience;
        bool[] customerServed = prefHelper.saveCustServed;
        M3Customer.SetLevel(this, prefHelper.saveLevel);
        for (int customerI = 0; customerI < customers.Length; customerI++)
        {
            customers[customerI].selected = tileTypes[customerTypes[customerI]];
            customers[customerI].selected.selected = true;
            customers[customerI].collectedTiles = customerTilesCollected[customerI];
            customers[customerI].tilesToCollect = customerTilesToCollect[customerI];
            customers[customerI].patience = customerPatience[customerI];
        }
        // Restore runs only after every customer's fields are set, in a separate pass.
        for (int customerI = 0; customerI < customers.Length; customerI++)
        {
            customers[customerI].Restore(customerServed[customerI]);
        }
        scoreKeeper.score = prefHelper.saveScore;
        scoreKeeper.UpdateScore();

        heartMeter.numHearts = prefHelper.saveNumHearts;
        if (null != currPet) currPet.Fill = prefHelper.savePetLevel;   // no pet when the player took it off in the store
    }

    /// <summary>
    /// Assigns a random type to each cell without a tile; it creates no objects. With avoidMatches,
    /// a type that would complete a run is rerolled up to five times and may still be kept. With
    /// requireMove, the whole pass repeats while no match was left in and no move exists.
    /// </summary>
    private void PopulateGrid(bool avoidMatches, bool requireMove)
    {
        bool matchMade;
        bool cachedLimits = false;
        do
        {
            matchMade = false;
            // Limits are cached on the first pass and restored before each repeat, with the weight
            // total reset, so every repeat draws from the same limits.
            if (cachedLimits)
            {
                m_totalWeight = -1;
                foreach (TileData tileType in m_allTiles)
                {
                    tileType.RestoreLimit();
                }
            }
            else
            {
                cachedLimits = true;
                foreach (TileData tileType in m_allTiles)
                {
                    tileType.CacheLimit();
                }
            }
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    GridSpace gridSpace = m_grid[r, c];
                    if (null == gridSpace.Tile)
                    {
                        gridSpace.TileType = SelectTile();
                        bool matched = PartOfAnyMatch(r, c);
                        int rerolls = 0;
                        // Click-tap types are never rerolled, and PartOfAnyMatch never counts them
                        // as a match.
                        while (avoidMatches && rerolls < 5 && (matched && !gridSpace.TileType.clickTapActivate))
                        {
                            rerolls++;
                            gridSpace.TileType = SelectTile();
                            matched = PartOfAnyMatch(r, c);
                        }
                        // A match left in ends the repeat loop, because Update will clear it and
                        // refill anyway.
                        if (matched)
                        {
                            matchMade = true;
                        }
                    }
                }
            }
        } while (!matchMade && requireMove && !HasMove(null, true));
    }

    /// <summary>
    /// With onlyStandardTiles, a type must be basic as well as enabled to be drawn.
    /// </summary>
    private bool VerifyCanGenerateTile(TileData tileType)
    {
        if (onlyStandardTiles)
        {
            return tileType.IsBasicTile() && tileType.canGenerate;
        }
        else
        {
            return tileType.canGenerate;
        }
    }

    /// <summary>
    /// Weighted random draw over enabled types whose limit is unlimited or above zero. Example:
    /// weights 10, 10 and 5 give a total of 25. A target of 17 fails the first type (17 &gt;= 10),
    /// drops to 7, and picks the second type.
    /// </summary>
    private TileData SelectTile()
    {
        if (0 > m_totalWeight || m_totalWeightOnlyStandard != onlyStandardTiles)
        {
            m_totalWeightOnlyStandard = onlyStandardTiles;
            m_totalWeight = 0;
            foreach (TileData tileType in m_allTiles)
            {
                if (VerifyCanGenerateTile(tileType))
                {
                    if (!tileType.limited || 0 < tileType.limit)
                    {
                        m_totalWeight += tileType.GetWeight(m_bStoryMode);
                    }
                }
            }
        }

        // The int overload of Random.Range excludes its maximum, so target lies in [0, total).
        int target = UnityEngine.Random.Range(0, m_totalWeight);
        foreach (TileData tileType in m_allTiles)
        {
            if (VerifyCanGenerateTile(tileType))
            {
                if (!tileType.limited || 0 < tileType.limit)
                {
                    if (target < tileType.GetWeight(m_bStoryMode))
                    {
                        return tileType;
                    }
                    else
                    {
                        target -= tileType.GetWeight(m_bStoryMode);
                    }
                }
            }
        }
        // Reached when no eligible type takes the target, for example with a total of zero. The
        // first collected type is returned.
        Debug.Log("Something went very wrong when generating a tile");
        return m_allTiles[0];
    }

    /// <summary>
    /// Creates objects for every cell that has a type but no tile, scanning each column bottom-up.
    /// Example with fillStagger 0.1 and fallStagger 0.05: the first column with gaps starts at 0.1,
    /// its next new tile up at 0.15, and the next column with gaps at 0.2.
    /// </summary>
    private void FillGrid()
    {
        // A swap or revert in progress keeps its state so Update can still check it.
        if (Match3State.Moving != m_state && Match3State.Restoring != m_state)
        {
            m_state = Match3State.Falling;
        }
        float colStaggerOffset = fillStagger;
        for (int c = 0; c < cols; c++)
        {
            float staggerOffset = colStaggerOffset;
            bool pastEmpty = false;
            for (int r = rows - 1; r >= 0; r--)
            {
                GridSpace gridSpace = m_grid[r, c];
                if (null == gridSpace.Tile)
                {
                    // Fall distance r + 1 is counted from the spawn point half a row above the
                    // board. Row 0 falls one row and row 3 falls four.
                    CreateTile(gridSpace, m_origins, c, r + 1, staggerOffset);
                    staggerOffset += fallStagger;
                    pastEmpty = true;
                }
            }
            if (pastEmpty)
            {
                colStaggerOffset += fillStagger;
            }
        }
    }

    /// <summary>
    /// Returns {row, col} of the last click-tap tile in row-major order, or {-1, -1} when the board
    /// has none.
    /// </summary>
    public int[] FindSpecialTile()
    {
        int[] ret = new int[2];
        ret[0] = -1;
        ret[1] = -1;
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                TileData tileType = m_grid[r, c].TileType;
                if (null != tileType && tileType.clickTapActivate)
                {
                    ret[0] = r;
                    ret[1] = c;
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Instantiates a tile from the cell's assigned type under the tile root. A valid origin index
    /// starts it at that column's spawn point and animates it down with the given delay. Otherwise
    /// the cell is set with -1 for both times.
    /// </summary>
    private void CreateTile(GridSpace space, Vector3[] origins, int originIndex, int fallDistance, float staggerOffset)
    {
        TileData tileType = space.TileType;
        if (null != tileType)
        {
            GameObject tile = Instantiate(tileType.gameObject) as GameObject;
            tile.transform.parent = goTileRoot.transform;
            // The clone gets the type's tileTemplate value set on its own TileData.
            tile.GetComponent<TileData>().tileTemplate = tileType.tileTemplate;
            StartEffect(tile);
            if (!tileType.IsBasicTile())
            {
                OnAddedSpecialTile();
            }
            if (0 <= originIndex && origins.Length > originIndex)
            {
                tile.transform.position = origins[originIndex];
                space.Set(tileType, tile, staggerOffset, CalculateAnimationTime(fallDistance));
            }
            else
            {
                space.Set(tileType, tile, -1f, -1f);
            }
            tile.renderer.enabled = true;
        }
    }

    /// <summary>
    /// Geometric sum of per-cell times. With moveTime 0.1, animationScale 1 and moveScale 0.8, a
    /// distance of 3 gives 0.1 + 0.08 + 0.064 = 0.244. A distance of 0 gives 0.
    /// </summary>
    private float CalculateAnimationTime(int gridDistance)
    {
        float scale = 1.0f;
        float ret = 0f;
        for (int i = 0; i < gridDistance; i++)
        {
            ret += moveTime * scale * animationScale;
            scale *= moveScale;
        }
        return ret;
    }

    /// <summary>
    /// Reports whether the cell's type forms a run of three through it. The code scans rows above,
    /// then rows below, then columns to the left, then columns to the right. The scan that succeeds
    /// is recorded in lastMoveMatch (1 above, 2 spanning the column, 3 left, 4 spanning the row),
    /// and HasMove copies it into a move's direction. Empty and click-tap cells never match.
    /// </summary>
    private bool PartOfAnyMatch(int rIndex, int cIndex)
    {
        TileData type = m_grid[rIndex, cIndex].TileType;
        if (null == type || type.clickTapActivate)
        {
            return false;
        }

        //Check left
        int leftIndex = rIndex;
        // Two equal cells directly above already make a run of three.
        while (0 < leftIndex && (type == m_grid[leftIndex - 1, cIndex].TileType))
        {
            leftIndex--;
            if ((rIndex - leftIndex) >= 2)
            {
                lastMoveMatch = 1; //This line provides the functionality for checking for hints
                return true;
            }
        }

        //Check right
        int rightIndex = rIndex;
        // Counts from the topmost equal cell found above, so a cell in the middle of a run is
        // caught. Example: equal types at rows 3 and 5 checked from row 4 give 5 - 3 = 2 and code
        // 2.
        while ((rows - 1) > rightIndex && (type == m_grid[rightIndex + 1, cIndex].TileType))
        {
            rightIndex++;
            if ((rightIndex - leftIndex) >= 2)
            {
                lastMoveMatch = 2;
                return true;
            }
        }
        //Check down
        int downIndex = cIndex;
        // Same test along the row, first to the left of the cell.
        while (0 < downIndex && (type == m_grid[rIndex, downIndex - 1].TileType))
        {
            downIndex--;
            if ((cIndex - downIndex) >= 2)
            {
                lastMoveMatch = 3;
                return true;
            }
        }
        //Check up
        int upIndex = cIndex;
        // Counts from the leftmost equal cell found, so a middle cell of a horizontal run returns
        // code 4.
        while ((cols - 1) > upIndex && (type == m_grid[rIndex, upIndex + 1].TileType))
        {
            upIndex++;
            if ((upIndex - downIndex) >= 2)
            {
                lastMoveMatch = 4;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Marks every run of three or more and returns how many runs there are, with the longest
    /// length in pLongestMatch. A cell can join a horizontal and a vertical run, so an L shape
    /// counts as two.
    /// </summary>
    private int FindMatches(ref int pLongestMatch)
    {
        int totalMatches = 0;
        int longestMatch = 0;
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                TileData type = m_grid[r, c].TileType;
                if (null != type && !type.clickTapActivate)
                {
                    // Runs start only at cells not already marked horizontally, so a run of four
                    // is reported once, from its leftmost cell. c < cols - 2 skips starts that
                    // cannot fit three.
                    if (c < cols - 2 && !m_grid[r, c].IsMatchedHorizontal)
                    {
                        //Check for horizontal matches
                        int rightIndex = c;
                        while ((rightIndex + 1) < cols && (m_grid[r, rightIndex + 1].TileType == type))
                        {
                            rightIndex++;
                        }
                        // match is the number of equal cells after the start. Example: A A A A
                        // from column 0 gives rightIndex 3, match 3, and a run length of 4.
                        int match = (rightIndex - c);
                        if (2 <= match)
                        {
                            for (int i = c; i <= rightIndex; i++)
                            {
                                m_grid[r, i].MatchHorizontal();
                            }
                            totalMatches++;
                            int matchLen = (rightIndex - c + 1);
                            OnMatchMade(new MatchMadeArgs(r, c, true, matchLen, m_chainCount));
                            if (longestMatch < matchLen)
                            {
                                longestMatch = matchLen;
                            }
                        }
                    }
                    // Same scan downward; row indices grow toward the bottom.
                    if (r < rows - 2 && !m_grid[r, c].IsMatchedVertical)
                    {
                        //Check for vertical matches
                        int downIndex = r;
                        while ((downIndex + 1) < rows && (type == m_grid[downIndex + 1, c].TileType))
                        {
                            downIndex++;
                        }
                        int match = (downIndex - r);
                        if (2 <= match)
                        {
                            for (int i = r; i <= downIndex; i++)
                            {
                                m_grid[i, c].MatchVertical();
                            }
                            totalMatches++;
                            int matchLen = (downIndex - r + 1);
                            OnMatchMade(new MatchMadeArgs(r, c, false, matchLen, m_chainCount));
                            if (longestMatch < matchLen)
                            {
                                longestMatch = matchLen;
                            }
                        }
                    }
                }
            }
        }
        pLongestMatch = longestMatch;
        return totalMatches;
    }

    /// <summary>
    /// Destroys every cell FindMatches marked and spawns a match effect at each one. The effect's
    /// lifetime shrinks with faster animation: a modifier of 2 halves it. Mark(false) on the
    /// emptied cell feeds the all-marked check in Update.
    /// </summary>
    private void RemoveMatchedTiles()
    {
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                GridSpace gridSpace = m_grid[r, c];
                if (gridSpace.IsMatched)
                {
                    if (null != matchEffect)
                    {
                        GameObject effect = Instantiate(matchEffect) as GameObject;
                        effect.transform.position = gridSpace.Tile.transform.position;
                        StartEffect(effect);
                        effect.GetComponent<M3Suicide>().lifetime /= animSpeedModifier;
                        effect.GetComponent<M3Suicide>().enabled = true;
                    }
                    DestroyTile(r, c, TileDestroyedArgs.DestroyType.Matched);
                    gridSpace.Mark(false);
                }
            }
        }
    }

    /// <summary>
    /// Moves tiles down each column to close gaps, keeping their order. backTrackRow walks up from
    /// the bottom as the destination, and resetRow finds the next tile above it. Example in 6 rows:
    /// A, B, empty, C, empty, D from the top ends with rows 2 to 5 holding A, B, C, D. Each moved
    /// tile animates over the rows it falls.
    /// </summary>
    private void DropTiles()
    {
        for (int c = 0; c < cols; c++)
        {
            int resetRow = rows - 2;
            int backTrackRow = rows - 1;
            while (resetRow >= 0)
            {
                if (null != m_grid[backTrackRow, c].Tile)
                {
                    backTrackRow--;
                    if (backTrackRow >= resetRow)
                    {
                        resetRow = backTrackRow - 1;
                    }
                }
                else
                {
                    while (0 <= resetRow && null == m_grid[resetRow, c].Tile)
                    {
                        resetRow--;
                    }
                    if (0 <= resetRow)
                    {
                        m_grid[backTrackRow, c].Set(m_grid[resetRow, c].TileType, m_grid[resetRow, c].Tile, 0f, CalculateAnimationTime(backTrackRow - resetRow));
                        m_grid[resetRow, c].Clear();
                    }
                    resetRow--;
                    backTrackRow--;
                }
            }
        }
    }

    /// <summary>
    /// True when either cell of a completed swap is now part of a run. Null, None and Select moves
    /// never count.
    /// </summary>
    private bool MoveMadeMatch(M3Move move)
    {
        if (move == null || M3Move.MoveType.None == move.moveType || move.moveType == M3Move.MoveType.Select)
        {
            return false;
        }
        else if (PartOfAnyMatch(move.row, move.col))
        {
            return true;
        }
        else if (move.moveType == M3Move.MoveType.Horizontal)
        {
            return PartOfAnyMatch(move.row, move.col + 1);
        }
        else
        {
            return PartOfAnyMatch(move.row + 1, move.col);
        }
    }

    /// <summary>
    /// Finds whether any adjacent swap would form a run, and with checkClickTap also whether any
    /// click-tap tile exists. Each swap is tried by exchanging TileType values and putting them
    /// back, leaving the board as it was. With a null move it returns at the first find. Otherwise
    /// it keeps scanning and fills move with one find chosen at random.
    /// </summary>
    private bool HasMove(M3Move move, bool checkClickTap)
    {
        int foundMoves = 0;
        for (int r = 0; r < rows; r++)
        {
            for (int c = 1; c < cols; c++)
            {
                // Equal neighbours are skipped, since swapping them changes nothing.
                if (m_grid[r, c - 1].TileType != m_grid[r, c].TileType)
                {
                    TileData leftType = m_grid[r, c - 1].TileType;
                    m_grid[r, c - 1].TileType = m_grid[r, c].TileType;
                    m_grid[r, c].TileType = leftType;
                    bool matched =
                        PartOfAnyMatch(r, c - 1) ||
                        PartOfAnyMatch(r, c);
                    m_grid[r, c].TileType = m_grid[r, c - 1].TileType;
                    m_grid[r, c - 1].TileType = leftType;
                    if (matched)
                    {
                        if (move == null)
                            return true;
                        foundMoves++;
                        // Each new find replaces the stored one with probability 1/n. This
                        // reservoir rule makes every valid move equally likely to be chosen.
                        if (foundMoves == 1 || UnityEngine.Random.value < (1f / foundMoves))
                        {
                            move.moveType = M3Move.MoveType.Horizontal;
                            move.row = r;
                            move.col = c - 1;
                            move.direction = lastMoveMatch;
                        }
                    }
                }
            }
        }
        for (int c = 0; c < cols; c++)
        {
            for (int r = 1; r < rows; r++)
            {
                if (m_grid[r - 1, c].TileType != m_grid[r, c].TileType)
                {
                    TileData upType = m_grid[r - 1, c].TileType;
                    m_grid[r - 1, c].TileType = m_grid[r, c].TileType;
                    m_grid[r, c].TileType = upType;
                    bool matched =
                        PartOfAnyMatch(r - 1, c) ||
                        PartOfAnyMatch(r, c);
                    m_grid[r, c].TileType = m_grid[r - 1, c].TileType;
                    m_grid[r - 1, c].TileType = upType;
                    if (matched)
                    {
                        if (move == null)
                            return true;
                        foundMoves++;
                        if (foundMoves == 1 || UnityEngine.Random.value < (1f / foundMoves))
                        {
                            move.moveType = M3Move.MoveType.Vertical;
                            move.row = r - 1;
                            move.col = c;
                            move.direction = lastMoveMatch;
                        }
                    }
                }
            }
        }
        // A click-tap tile counts as a move because tapping it activates it.
        if (checkClickTap)
        {
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    TileData tileType = m_grid[r, c].TileType;
                    if (null != tileType && tileType.clickTapActivate)
                    {
                        if (move == null)
                            return true;
                        foundMoves++;
                        if (foundMoves == 1 || UnityEngine.Random.value < (1f / foundMoves))
                        {
                            move.moveType = M3Move.MoveType.Select;
                            move.row = r;
                            move.col = c;
                            move.direction = 0;
                        }
                    }
                }
            }
        }
        return (0 != foundMoves);
    }

    /// <summary>
    /// Records the press point in world x and y from the camera ray. It also restarts stir
    /// tracking; that first UpdateStir call only seeds the stir box.
    /// </summary>
    public void MouseLikeDown(Vector2 screenLocation, Camera mouseCamera)
    {
        if (!m_hasDragStart)
        {
            Ray ray = mouseCamera.ScreenPointToRay(new Vector3(screenLocation.x, screenLocation.y));
            m_hasDragStart = true;
            m_dragStartPoint.x = ray.origin.x;
            m_dragStartPoint.y = ray.origin.y;
            ResetStirCount();
            UpdateStir(m_dragStartPoint, Time.deltaTime);
        }
    }

    /// <summary>
    /// Pointer motion matters only while the board is locked, where it feeds the stir unlock.
    /// </summary>
    public void MouseLikeMove(Vector2 screenLocation, Camera mouseCamera, float moveTime)
    {
        if (Match3State.Locked == m_state && m_hasDragStart)
        {
            //Check stirring
            Ray ray = mouseCamera.ScreenPointToRay(new Vector3(screenLocation.x, screenLocation.y));
            UpdateStir(new Vector2(ray.origin.x, ray.origin.y), moveTime);
        }
    }

    /// <summary>
    /// Turns a press-release pair into a swap, a tap selection or a click-tap activation.
    /// </summary>
    public void MouseLikeUp(Vector2 screenLocation, Camera mouseCamera)
    {
        //Is event holdover from the old version of the input system
        if (!m_hasDragStart)
        {
            return;
        }
        m_hasDragStart = false;

        // Input is ignored while a swap or revert is in flight or a destroyed tile is waiting for
        // refill. The press state is still cleared above.
        if (Match3State.Empty == m_state || Match3State.Moving == m_state || Match3State.Restoring == m_state || m_hasDestroyed)
        {
            return;
        }

        if (Match3State.Locked == m_state)
        {
            return;
        }

        //Cleans the input to map onto the game
        M3DragData dragStart = new M3DragData();
        GetDragData(dragStart, m_dragStartPoint);

        Ray ray = mouseCamera.ScreenPointToRay(new Vector3(screenLocation.x, screenLocation.y));

        M3DragData dragEnd = new M3DragData();
        GetDragData(dragEnd, new Vector2(ray.origin.x, ray.origin.y));

        M3Move move = new M3Move();
        DetermineMove(move, dragStart, dragEnd);

        //No output
        if (M3Move.MoveType.None == move.moveType)
        {
            ClearSelection();
            return;
        }

        // A tap next to the selected tile becomes a swap, with row and col set to the top or left
        // cell of the pair. Example: with (2, 3) selected, tapping (2, 4) swaps (2, 3) and (2, 4);
        // tapping (2, 2) swaps (2, 2) and (2, 3).
        if (move.moveType == M3Move.MoveType.Select && m_hasSelectedTile)
        {
            if (move.row == m_selectedRow && move.col == m_selectedCol)
            {
                ClearSelection();
                return;
            }
            if (m_selectedRow == move.row && m_selectedCol == move.col + 1)
            {
                move.moveType = M3Move.MoveType.Horizontal;
            }
            else if (m_selectedRow == move.row && move.col == m_selectedCol + 1)
            {
                move.moveType = M3Move.MoveType.Horizontal;
                move.col = m_selectedCol;
            }
            else if (m_selectedCol == move.col && m_selectedRow == move.row + 1)
            {
                move.moveType = M3Move.MoveType.Vertical;
            }
            else if (m_selectedCol == move.col && move.row == m_selectedRow + 1)
            {
                move.moveType = M3Move.MoveType.Vertical;
                move.row = m_selectedRow;
            }
        }
        // The selection is cleared before acting, so a tap on a tile that is not adjacent just
        // moves the selection there.
        ClearSelection();

        //Needs a click tap
        if (move.moveType == M3Move.MoveType.Select)
        {
            GridSpace gridSpace = m_grid[move.row, move.col];
            TileData tileType = gridSpace.TileType;
            // A click-tap tile activates and is destroyed, which sets m_hasDestroyed so the next
            // settle drops and refills. Any other tile becomes the selection.
            if (gridSpace.CanMove && null != tileType)
            {
                if (tileType.clickTapActivate)
                {
                    tileType.Activate(this, move.row, move.col, gridSpace);
                    DestroyTile(move.row, move.col, TileDestroyedArgs.DestroyType.Activated);
                }
                else
                {
                    Select(move.row, move.col);
                }
            }
        }
        //True move
        else if (SwitchTiles(move))
        {
            // The swap is judged by Update once its animation finishes.
            m_state = Match3State.Moving;
            m_lastMove = move;
        }
    }

    /// <summary>
    /// Converts a world point into board-relative offsets, cell indices and edge flags. An edge
    /// flag means the point is within a quarter cell of that side. Example with column width 1: x =
    /// 2.9 from the left edge gives col 2, remainder 0.9 and rightEdge, because 0.9 + 0.25 &gt; 1.
    /// Points outside the board are clamped to the nearest cell with the outer edge flag set.
    /// </summary>
    private void GetDragData(M3DragData dragData, Vector2 dragPoint)
    {
        dragData.x = dragPoint.x - m_left;
        dragData.y = m_top - dragPoint.y;

        //Calculate columns and sides
        if (0f > dragData.x)
        {
            dragData.unclampedCol = -1;
            dragData.col = 0;
            dragData.leftEdge = true;
        }
        else
        {
            dragData.unclampedCol = (int)(dragData.x * cols / gameWidth);
            if (cols <= dragData.unclampedCol)
            {
                dragData.unclampedCol = cols;
                dragData.col = cols - 1;
                dragData.rightEdge = true;
            }
            else
            {
                dragData.col = dragData.unclampedCol;
                float buffer = 0.25f * m_colWidth;
                float remainder = dragData.x - gameWidth * dragData.col / cols;
                dragData.leftEdge = (remainder < buffer);
                dragData.rightEdge = (remainder + buffer > m_colWidth);
            }
        }

        //Calculate rows and edges
        if (0f > dragData.y)
        {
            dragData.unclampedRow = -1;
            dragData.row = 0;
            dragData.topEdge = true;
        }
        else
        {
            // y grows downward from the top edge here, matching row indices.
            dragData.unclampedRow = (int)(dragData.y * rows / gameHeight);
            if (rows <= dragData.unclampedRow)
            {
                dragData.unclampedRow = rows;
                dragData.row = rows - 1;
                dragData.bottomEdge = true;
            }
            else
            {
                dragData.row = dragData.unclampedRow;
                float buffer = m_rowHeight / 4f;
                float remainder = dragData.y - gameHeight * dragData.row / rows;
                dragData.topEdge = (remainder < buffer);
                dragData.bottomEdge = (remainder + buffer > m_rowHeight);
            }
        }
    }

    /// <summary>
    /// Builds a move from a drag. row and col always name the top or left cell of the swapped pair.
    /// </summary>
    private void DetermineMove(M3Move move, M3DragData startDrag, M3DragData endDrag)
    {
        // if at the same place
        if (startDrag.row == endDrag.row && startDrag.col == endDrag.col)
        {
            // Within one cell, a press near one side and a release near the opposite side swaps
            // with the neighbour on the release side, if that neighbour exists. Anything else is a
            // tap.
            if (startDrag.leftEdge && endDrag.rightEdge && (endDrag.col + 1) < cols)
            {
                move.moveType = M3Move.MoveType.Horizontal;
                move.row = startDrag.row;
                move.col = startDrag.col;
            }
            else if (startDrag.rightEdge && endDrag.leftEdge && endDrag.col > 0)
            {
                move.moveType = M3Move.MoveType.Horizontal;
                move.row = startDrag.row;
                move.col = startDrag.col - 1;
            }
            else if (startDrag.topEdge && endDrag.bottomEdge && (endDrag.row + 1) < rows)
            {
                move.moveType = M3Move.MoveType.Vertical;
                move.row = startDrag.row;
                move.col = startDrag.col;
            }
            else if (startDrag.bottomEdge && endDrag.topEdge && endDrag.row > 0)
            {
                move.moveType = M3Move.MoveType.Vertical;
                move.row = startDrag.row - 1;
                move.col = startDrag.col;
            }
            else
            {
                move.moveType = M3Move.MoveType.Select;
                move.row = startDrag.row;
                move.col = startDrag.col;
            }
            return;
        }

        int rowRange = endDrag.row - startDrag.row;
        int colRange = endDrag.col - startDrag.col;
        // A diagonal drag keeps only its longer axis. Equal lengths keep both, so neither branch
        // below runs and the move is left unchanged.
        if (rowRange != 0 && colRange != 0)
        {
            int absrow = rowRange < 0 ? -rowRange : rowRange;
            int abscol = colRange < 0 ? -colRange : colRange;
            if (absrow > abscol)
            {
                colRange = 0;
            }
            else if (abscol > absrow)
            {
                rowRange = 0;
            }
        }
        if (rowRange == 0)
        {
            move.moveType = M3Move.MoveType.Horizontal;
            move.row = startDrag.row;
            // A drag that starts near the right edge and crosses two or more columns is taken to
            // aim one pair further. Example: from col 1, releasing at col 3 swaps cols 2 and 3
            // rather than 1 and 2.
            if (startDrag.rightEdge && colRange > 1)
            {
                move.col = startDrag.col + 1;
            }
            else if (colRange > 0)
            {
                move.col = startDrag.col;
            }
            else if (startDrag.leftEdge && colRange < -1)
            {
                // The leftward case mirrors this. Starting at col 3 near the left edge and
                // releasing at col 1 swaps cols 1 and 2.
                move.col = startDrag.col - 2;
            }
            else
            {
                move.col = startDrag.col - 1;
            }
        }
        else if (colRange == 0)
        {
            move.moveType = M3Move.MoveType.Vertical;
            move.col = startDrag.col;
            // Same rule vertically, where a larger row is lower on the board.
            if (startDrag.bottomEdge && rowRange > 1)
            {
                move.row = startDrag.row + 1;
            }
            else if (rowRange > 0)
            {
                move.row = startDrag.row;
            }
            else if (startDrag.topEdge && rowRange < -1)
            {
                move.row = startDrag.row - 2;
            }
            else
            {
                move.row = startDrag.row - 1;
            }
        }
    }

    /// <summary>
    /// Records the selection and shows the indicator one unit further along z than the cell.
    /// </summary>
    private void Select(int row, int col)
    {
        m_hasSelectedTile = true;
        m_selectedRow = row;
        m_selectedCol = col;

        // move the selection indicator
        Vector3 selectionPos = m_grid[row, col].Position;
        selectionPos.z++;
        selectDisplay.transform.position = selectionPos;

        // start the effect
        StartEffect(selectDisplay);
    }

    /// <summary>
    /// Hides the indicator only when something was selected.
    /// </summary>
    private void ClearSelection()
    {
        if (m_hasSelectedTile)
        {
            ClearEffect(selectDisplay);
            m_hasSelectedTile = false;
        }
    }

    /// <summary>
    /// Exchanges tile objects and types between the two cells of a swap, each animated over one
    /// cell. It refuses None and Select moves, and any pair where a cell cannot move.
    /// </summary>
    private bool SwitchTiles(M3Move move)
    {
        if (M3Move.MoveType.None == move.moveType || move.moveType == M3Move.MoveType.Select)
        {
            return false;
        }
        GridSpace gridSpaceA = m_grid[move.row, move.col];
        GridSpace gridSpaceB;
        if (move.moveType == M3Move.MoveType.Horizontal)
        {
            gridSpaceB = m_grid[move.row, move.col + 1];
        }
        else
        {
            gridSpaceB = m_grid[move.row + 1, move.col];
        }

        if (!gridSpaceA.CanMove || !gridSpaceB.CanMove)
        {
            return false;
        }

        GameObject tmpTile = gridSpaceA.Tile;
        TileData tmpType = gridSpaceA.TileType;
        float animationTime = CalculateAnimationTime(1);

        gridSpaceA.Set(gridSpaceB.TileType, gridSpaceB.Tile, -1f, animationTime);
        gridSpaceB.Set(tmpType, tmpTile, -1f, animationTime);

        return true;
    }

    /// <summary>
    /// Shows a hint for a random available move after enough idle time and hides it later. Hints
    /// never show while tiles animate or the board is locked.
    /// </summary>
    private void UpdateHint(bool animating)
    {
        if (null == h_hint || null == v_hint || null == s_hint)
        {
            return;
        }

        if (animating || Match3State.Locked == m_state)
        {
            HideHint();
            return;
        }
        if (null == m_displayedHint)
        {
            m_hintTime += Time.deltaTime * hintModifier;
        }
        else
        {
            m_hintTime += Time.deltaTime;
        }

        // A hint appears only when none is shown, the delay has elapsed and the hintsEnabled
        // preference is on.
        if (null == m_displayedHint && hintDelay <= m_hintTime && PlayerPrefsX.GetBool("hintsEnabled", true, false))
        {
            M3Move hintMove = new M3Move();
            if (HasMove(hintMove, true))
            {
                Vector3 hintPos = new Vector3(0.0f, 0.0f, 0.0f);
                if (hintMove.moveType == M3Move.MoveType.Horizontal)
                {
                    m_displayedHint = h_hint;
                    hintPos = (m_grid[hintMove.row, hintMove.col].Position + m_grid[hintMove.row, hintMove.col + 1].Position) * 0.5f;
                }
                else if (hintMove.moveType == M3Move.MoveType.Vertical)
                {
                    m_displayedHint = v_hint;
                    hintPos = (m_grid[hintMove.row, hintMove.col].Position + m_grid[hintMove.row + 1, hintMove.col].Position) * 0.5f;
                }
                else if (hintMove.moveType == M3Move.MoveType.Select)
                {
                    m_displayedHint = s_hint;
                    hintPos = m_grid[hintMove.row, hintMove.col].Position;
                }
                if (null != m_displayedHint)
                {
                    PlaySound(hintSound);
                    hintPos.z = hintPos.z + hintZOffset;
                    m_displayedHint.transform.position = hintPos;
                    StartEffect(m_displayedHint);
                    m_hintTime = 0f;
                    // The horizontal flag is false for both vertical swaps and taps. The direction
                    // is the PartOfAnyMatch code recorded when HasMove chose the move.
                    OnGameHintActive(new HintActiveArgs(hintMove.row, hintMove.col, (M3Move.MoveType.Horizontal == hintMove.moveType), hintMove.direction));
                }
            }
        }
        else if (null != m_displayedHint && hintDuration <= m_hintTime && !hintTutorialActive)
        {
            // A shown hint stays until hintDuration has passed since it appeared, and indefinitely
            // while the hint tutorial is active.
            HideHint();
        }
    }

    /// <summary>
    /// Resets the timer only when a hint was actually shown, so idle time keeps counting otherwise.
    /// </summary>
    private void HideHint()
    {
        if (null != m_displayedHint)
        {
            ClearEffect(m_displayedHint);
            m_displayedHint = null;
            m_hintTime = 0f;
            OnGameHintEnded();
        }
    }

    /// <summary>
    /// Turns on an effect object and all its descendants: renderer, particle emission, Animation
    /// and M3AnimTexture, whichever are present.
    /// </summary>
    public static void StartEffect(GameObject effectObject)
    {
        if (null != effectObject)
        {
            if (null != effectObject.renderer)
            {
                effectObject.renderer.enabled = true;
            }

            ParticleEmitter emitter = effectObject.GetComponent<ParticleEmitter>();
            if (null != emitter)
            {
                emitter.enabled = true;
                emitter.emit = true;
            }

            Animation anim = effectObject.GetComponent<Animation>();
            if (null != anim)
            {
                anim.Play();
            }

            M3AnimTexture texAnim = effectObject.GetComponent<M3AnimTexture>();
            if (null != texAnim)
            {
                texAnim.Play();
            }

            foreach (Transform child in effectObject.transform)
            {
                StartEffect(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Reverse of StartEffect. It hides renderers, stops and clears particles, rewinds animations
    /// and sets texture animations to frame 0, for the object and all its descendants.
    /// </summary>
    public static void ClearEffect(GameObject effectObject)
    {
        if (null != effectObject)
        {
            if (null != effectObject.renderer)
            {
                effectObject.renderer.enabled = false;
            }

            ParticleEmitter emitter = effectObject.GetComponent<ParticleEmitter>();
            if (null != emitter)
            {
                emitter.emit = false;
                emitter.ClearParticles();
            }

            Animation anim = effectObject.GetComponent<Animation>();
            if (null != anim)
            {
                anim.Stop();
                anim.Rewind();
            }

            M3AnimTexture texAnim = effectObject.GetComponent<M3AnimTexture>();
            if (null != texAnim)
            {
                texAnim.SetFrame(0);
            }

            foreach (Transform child in effectObject.transform)
            {
                ClearEffect(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Maps world y to a row. It returns -1 while locked or above the board. Points below the board
    /// give rows or more, so callers must check the range.
    /// </summary>
    public int GetRow(float worldY)
    {
        if (Match3State.Locked == m_state)
        {
            return -1;
        }
        float row = m_top - worldY;
        if (0f > row)
        {
            return -1;
        }
        return (int)(row * rows / gameHeight);
    }

    /// <summary>
    /// Same for columns. Points right of the board give cols or more.
    /// </summary>
    public int GetCol(float worldX)
    {
        if (Match3State.Locked == m_state)
        {
            return -1;
        }
        float col = worldX - m_left;
        if (0f > col)
        {
            return -1;
        }
        return (int)(col * cols / gameWidth);
    }

    /// <summary>
    /// True when any cell holds a click-tap type.
    /// </summary>
    public bool HasClickTapTile()
    {
        foreach (GridSpace gridSpace in m_grid)
        {
            TileData tileType = gridSpace.TileType;
            if (null != tileType && tileType.clickTapActivate)
            {
                return true;
            }
        }
        return false;
    }

    private void ResetShake()
    {
        m_shakeCount = 0;
        m_xShakeVel = 0f;
        m_yShakeVel = 0f;
    }

    /// <summary>
    /// When not locked, only records acceleration. When locked, the change in averaged acceleration
    /// pushes a shake velocity that jitters the tiles. A spring pulls them home, and four completed
    /// shakes unlock the board.
    /// </summary>
    private void UpdateShake()
    {
        if (Match3State.Locked != m_state)
        {
            UpdateAccleration(null, null, null);
            return;
        }
        //Lock in curr acceleration
        float xAccel = avgAccel(m_xAccelBuffer);
        float yAccel = avgAccel(m_yAccelBuffer);

        //Update buffers, ignores z acceleration
        UpdateAccleration(null, null, null);
        float newXAccel = avgAccel(m_xAccelBuffer);
        float newYAccel = avgAccel(m_yAccelBuffer);

        //Update velocities
        m_xShakeVel -= (newXAccel - xAccel);
        m_yShakeVel += (newYAccel - yAccel);
        // 0.1 raised to the frame time keeps 10% of the velocity per second. At 60 fps each frame
        // keeps about 96%.
        float velDamp = Mathf.Pow(0.1f, Time.deltaTime);
        m_xShakeVel *= velDamp;
        m_yShakeVel *= velDamp;

        //Compute bounds
        float tMinX = m_left + (0.5f * m_colWidth);
        float tMaxX = m_right - (0.5f * m_colWidth);
        float tMinY = m_bottom + (0.5f * m_rowHeight);
        float tMaxY = m_top - (0.5f * m_rowHeight);

        foreach (GridSpace gridSpace in m_grid)
        {
            GameObject tile = gridSpace.Tile;
            if (null != tile)
            {
                Vector3 pos = tile.transform.position;

                //Jitter: A little randomness to keep things interestingp
                pos.x += UnityEngine.Random.Range(0.05f, 0.1f) * gameWidth * Time.deltaTime * m_xShakeVel;
                pos.y += UnityEngine.Random.Range(0.05f, 0.1f) * gameHeight * Time.deltaTime * m_yShakeVel;

                //Spring: Grab a little bit to keep thngs closer to the middle
                float deltaX = gridSpace.Position.x - pos.x;
                float deltaY = gridSpace.Position.y - pos.y;

                pos.x += 0.6f * Time.deltaTime * deltaX;
                pos.y += 0.6f * Time.deltaTime * deltaY;

                //Verify bounds, are the tiles in the board.
                if (pos.x < tMinX)
                {
                    pos.x = tMinX;
                }
                else if (pos.x > tMaxX)
                {
                    pos.x = tMaxX;
                }
                if (pos.y < tMinY)
                {
                    pos.y = tMinY;
                }
                else if (pos.y > tMaxY)
                {
                    pos.y = tMaxY;
                }
                tile.transform.position = pos;
            }
        }

        // ORs the last 32 frames of flags. Every sample sets exactly one of the front and back
        // bits, so that pair completes whenever the window holds one z sample above the threshold
        // and one at or below it.
        int flags = 0;
        foreach (int vals in m_shakeFlags)
        {
            flags |= vals;
        }
        //Did the magic certain shake happen? Is the magic number still magic?
        if (((flags & (kShakeLeft | kShakeRight)) == (kShakeLeft | kShakeRight)) || ((flags & (kShakeUp | kShakeDown)) == (kShakeUp | kShakeDown)) || ((flags & (kShakeFront | kShakeBack)) == (kShakeFront | kShakeBack)))
        {
            // The ring is cleared after each counted shake, so the next shake needs fresh samples.
            m_shakeCount++;
            for (int i = 0; i < m_shakeFlags.Length; i++)
            {
                m_shakeFlags[i] = 0;
            }
            // Four counted shakes unlock the board, destroying all tiles, and report the unlock
            // method as an analytics event.
            if (4 <= m_shakeCount)
            {
                UnlockBoard(true);
                Dictionary<string, string> flurryParams = new Dictionary<string, string>();
                flurryParams.Add("Unlock Method", "Shake");
                FlurryManager.ReportEvent("Cauldron Crash", flurryParams);
            }
        }
    }

    /// <summary>
    /// Writes one Input.acceleration sample into each three-slot ring, with the device's y axis
    /// stored in the x buffer and its x axis in the y buffer. It then derives this frame's
    /// direction bits from the averages and stores them in the flag ring. The calls here all pass
    /// null for the three parameters.
    /// </summary>
    private void UpdateAccleration(object pXAccel, object pYAccel, object pZAccel)
    {
        //Update very basic accelration infrastructure
        m_xAccelBuffer[m_accelIndex] = Input.acceleration.y;
        m_yAccelBuffer[m_accelIndex] = Input.acceleration.x;
        m_zAccelBuffer[m_accelIndex] = Input.acceleration.z;
        // Wraps 0, 1, 2, 0, overwriting the oldest sample.
        m_accelIndex = (m_accelIndex + 1) % kAccelBufferSize;

        float xAccel = avgAccel(m_xAccelBuffer);
        float yAccel = avgAccel(m_yAccelBuffer);
        float zAccel = avgAccel(m_zAccelBuffer);

        //Track device shaking
        int flags = 0;

        // Example: an average of 0.4 sets right, -0.35 sets left, and 0.1 sets neither.
        if (xAccel > kShakeThreshold)
        {
            flags |= kShakeRight;
        }
        else if (xAccel < -kShakeThreshold)
        {
            flags |= kShakeLeft;
        }

        if (yAccel > kShakeThreshold)
        {
            flags |= kShakeUp;
        }
        else if (yAccel < -kShakeThreshold)
        {
            flags |= kShakeDown;
        }

        if (zAccel > kShakeThreshold)
        {
            flags |= kShakeFront;
        }
        else if (zAccel <= kShakeThreshold)//not allowed to cancel with z direction towards player
        {
            flags |= kShakeBack;
        }

        m_shakeFlags[m_shakeFlagsIndex] = flags;
        m_shakeFlagsIndex = (m_shakeFlagsIndex + 1) % kShakeFlagBufferSize;
        if (pXAccel != null)
        {
            pXAccel = xAccel;
        }
        if (pYAccel != null)
        {
            pYAccel = yAccel;
        }
        if (pZAccel != null)
        {
            pZAccel = zAccel;
        }
    }

    /// <summary>
    /// Plain mean of the buffer. Slots not yet written count as their initial 0.
    /// </summary>
    private float avgAccel(float[] accelValues)
    {
        float retVal = 0f;
        foreach (float val in accelValues)
        {
            retVal += val;
        }
        retVal /= accelValues.Length;
        return retVal;
    }

    /// <summary>
    /// -1 tells UpdateStir to treat the next point as a fresh start. The last quadrant is kept.
    /// </summary>
    private void ResetStirCount()
    {
        m_stirCount = -1;
    }

    /// <summary>
    /// Pushes tiles along with the pointer while the board is locked. It also counts quadrant steps
    /// around a shrinking box of recent points; twelve steps in one direction unlock the board.
    /// </summary>
    private void UpdateStir(Vector2 stirPoint, float moveTime)
    {
        // The first point only seeds the box and the last point.
        if (0 > m_stirCount)
        {
            m_stirCount = 0;
            m_stirBottomLeft = stirPoint;
            m_stirTopRight = stirPoint;
            m_lastStirPoint = stirPoint;
            return;
        }

        //Adjusts all pieces relative to mouse position
        Vector3 stirVel = new Vector3(stirPoint.x - m_lastStirPoint.x, stirPoint.y - m_lastStirPoint.y, 0f);
        Vector3 stirDir = stirVel;
        stirDir.Normalize();
        m_lastStirPoint = stirPoint;

        foreach (GridSpace gridSpace in m_grid)
        {
            GameObject tile = gridSpace.Tile;
            if (null != tile)
            {
                Vector3 pos = tile.transform.position;
                Vector3 diff = new Vector3(pos.x, pos.y, 0f);

                diff.x -= stirPoint.x;
                diff.y -= stirPoint.y;
                // A tile almost under the pointer gets a random offset instead, tried up to six
                // times. If all tries stay too close, the diagonal (colWidth, rowHeight) is used,
                // which keeps the distance away from zero.
                int reroll = 5;
                while (0 <= reroll && diff.sqrMagnitude < (0.125f * m_colWidth * m_rowHeight))
                {
                    reroll--;
                    diff.x = UnityEngine.Random.Range(-m_colWidth, m_colWidth);
                    diff.y = UnityEngine.Random.Range(-m_rowHeight, m_rowHeight);
                }
                if (0 > reroll)
                {
                    diff.x = m_colWidth;
                    diff.y = m_rowHeight;
                }

                float distSquared = diff.sqrMagnitude;
                // Push strength falls with squared distance and is capped at 1. With square cells
                // of size 1, a squared distance of 0.8 gives 1 and a squared distance of 4 gives
                // 0.2.
                float scaler = 0.4f * (((m_colWidth * m_colWidth) + (m_rowHeight * m_rowHeight)) / distSquared);
                if (1f < scaler)
                {
                    scaler = 1f;
                }

                Vector3 dir = diff;
                dir.Normalize();
                // Cosine between stir direction and tile direction. Tiles behind the pointer use
                // its absolute value at half strength.
                float alignment = (stirDir.x * dir.x) + (stirDir.y * dir.y);
                if (0f > alignment)
                {
                    alignment = -alignment;
                    scaler *= 0.5f;
                }

                // Aligned tiles are carried along with the pointer's motion. Tiles off to the side
                // are pushed outward by up to kShakeThreshold times the strength.
                pos = pos + (stirVel * (scaler * alignment));
                pos = pos + (dir * (kShakeThreshold * scaler * (1f - alignment)));

                tile.transform.position = pos;
            }
        }

        // Extends the box to contain the new point.
        if (stirPoint.x < m_stirBottomLeft.x)
        {
            m_stirBottomLeft.x = stirPoint.x;
        }
        else if (stirPoint.x > m_stirTopRight.x)
        {
            m_stirTopRight.x = stirPoint.x;
        }

        if (stirPoint.y < m_stirBottomLeft.y)
        {
            m_stirBottomLeft.y = stirPoint.y;
        }
        else if (stirPoint.y > m_stirTopRight.y)
        {
            m_stirTopRight.y = stirPoint.y;
        }
        Vector2 avgPos = (m_stirBottomLeft + m_stirTopRight) * 0.5f;
        // Shrinks the box toward its centre by 0.9 raised to the move time, so the centre follows
        // the pointer's recent path.
        float damp = Mathf.Pow(0.9f, moveTime);

        m_stirBottomLeft = avgPos + ((m_stirBottomLeft - avgPos) * damp);
        m_stirTopRight = avgPos + ((m_stirTopRight - avgPos) * damp);

        // Quadrant of the point relative to the box centre. World y is up, so smaller y is the
        // bottom.
        int lastQuad = m_stirLastQuadrant;
        if (stirPoint.x < avgPos.x)
        {
            if (stirPoint.y < avgPos.y)
            {
                m_stirLastQuadrant = kStirQuadrantBottomLeft;
            }
            else
            {
                m_stirLastQuadrant = kStirQuadrantTopLeft;
            }
        }
        else
        {
            if (stirPoint.y < avgPos.y)
            {
                m_stirLastQuadrant = kStirQuadrantBottomRight;
            }
            else
            {
                m_stirLastQuadrant = kStirQuadrantTopRight;
            }
        }

        // A +1 step is clockwise and a -1 step is counter-clockwise. A step against the current
        // direction resets the count and switches direction, and a jump across two quadrants
        // changes nothing.
        if (lastQuad != m_stirLastQuadrant)
        {
            if (((lastQuad + 1) % 4) == m_stirLastQuadrant)
            {
                if (m_stirClockwise)
                {
                    m_stirCount++;
                }
                else
                {
                    m_stirCount = 0;
                    m_stirClockwise = true;
                }
            }
            else if (((m_stirLastQuadrant + 1) % 4) == lastQuad)
            {
                if (m_stirClockwise)
                {
                    m_stirCount = 0;
                    m_stirClockwise = false;
                }
                else
                {
                    m_stirCount++;
                }
            }
            // Twelve steps are three full turns. The unlock is reported as an analytics event.
            if ((3 * 4) <= m_stirCount)
            {
                UnlockBoard(true);
                Dictionary<string, string> flurryParams = new Dictionary<string, string>();
                flurryParams.Add("Unlock Method", "Stir");
                FlurryManager.ReportEvent("Cauldron Crash", flurryParams);
            }
        }
    }

    /// <summary>
    /// Locks the board with the clear flag set. In story mode, Update then only moves the tiles
    /// away, and no unlock path runs because the state stays Locked.
    /// </summary>
    public void ClearBoard()
    {
        m_autoMoves = 0;
        m_chainCount = 0;
        ClearSelection();
        m_state = Match3State.Locked;
        m_bClearBoard = true;
    }

    /// <summary>
    /// Moves each tile down every frame by a step that depends on its column and row and is not
    /// scaled by frame time. Example: column 2, row 5 moves -0.25 - 0.5 - 0.25 = -1.0 per frame.
    /// Columns past 5 get no extra offset.
    /// </summary>
    private void UpdateClearingBoard()
    {
        for (int col = 0; col < cols; col++)
        {
            float offset = 0.0f;
            switch (col)
            {
                case 0: offset = -0.2f; break;
                case 1: offset = -0.3f; break;
                case 2: offset = -0.5f; break;
                case 3: offset = -0.5f; break;
                case 4: offset = -0.3f; break;
                case 5: offset = -0.2f; break;
            }
            for (int row = rows - 1; row >= 0; row--)
            {
                GridSpace gridSpace = m_grid[row, col];
                GameObject tile = gridSpace.Tile;
                if (null != tile)
                {
                    Vector3 fallStep = new Vector3(0f, -0.25f + offset + row * -0.05f, 0);
                    tile.transform.localPosition += fallStep;
                }
            }
        }
    }

    /// <summary>
    /// Ends a lock. It hides the crash display, returns to Stable and destroys every tile as
    /// Removed, which uses up no tile limits. m_requireMove and m_hasDestroyed then make the next
    /// settle drop and refill until a move exists.
    /// </summary>
    private void UnlockBoard(bool bPlaySound)
    {
        if (bPlaySound)
        {
            PlaySound(unlockSound);
        }

        crashDisplay.renderer.enabled = false;
        m_state = Match3State.Stable;
        m_requireMove = true;

        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                DestroyTile(r, c, TileDestroyedArgs.DestroyType.Removed);
            }
        }
    }

    /// <summary>
    /// Plays the clip through the shared source at the stored sfx volume. Returns false when either
    /// the clip or the source is missing.
    /// </summary>
    public bool PlaySound(M3AudioClip clip)
    {
        if (null != clip && null != source)
        {
            return clip.Play(source, PlayerPrefsX.GetFloat("sfxVolume", 1f, false));
        }
        return false;
    }

    /// <summary>
    /// Runs once per subscription and unsubscribes itself. The game enters its end phase, so no new
    /// customers are chosen, and customers' patience modifier grows by 25%.
    /// </summary>
    private void OnStoryModeTimerExpired(object sender, EventArgs args)
    {
        TimerBar.TimerExpired -= OnStoryModeTimerExpired;
        m_bStoryModeEndGame = true;
        patienceModifier *= 1.25f;

        openSign.GetComponent<Animation>().Play("opensign_out");
    }
}
