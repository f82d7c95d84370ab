using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

/// <summary>
/// <para>Keeps the player's saved data: the game left in progress (save*), the story progress,
/// the store inventory (store*) and the current quest.</para>
/// <para>Everything is read from the prefs when the scene loads, each field under its own name,
/// and PrefsLoaded tells the listeners a frame later. WritePrefs() writes everything back.</para>
/// </summary>
public class PrefHelper : MonoBehaviour
{
    // The game left in progress, taken when Match3 ends a game that is not over
    public bool saveExists;
    public int saveGold;
    public int saveCrystals;
    public int saveScore;
    public int saveLevel;                       // customer level (waves completed)
    public int saveNumHearts;                   // heart meter
    public int savePetLevel;                    // pet fill counted from empty: level * levelScore + fill
    public int[] saveBoardTiles;                // tile type of each cell, row by row
    public bool[] saveBoardMarks;               // whether each cell's back tile is marked, row by row
    public int[] saveCustTypes;                 // tile type each customer ordered
    public int[] saveCustCollectedTiles;
    public int[] saveCustTilesToCollect;
    public float[] saveCustPatience;
    public bool[] saveCustServed;
    public bool saveStoryModeActive;
    public float saveStoryTimerMax;
    public float saveStoryTimerRed;
    public float saveStoryTimerCur;
    public int currentStoryLevel;               // the story level being played
    public int currentStoryCustomersServed;

    // Story progress
    public int saveStoryLevel;                  // highest story level unlocked
    public int[] saveStoryStars;                // stars earned on each story level

    // Store inventory
    public int storeGold;
    public int storeCrystals;
    public int[] storePurchasedTiles;           // count owned of each TileData.TileType
    public bool[] storePurchasedBackgroundTiles; // each M3BackTile.BackTileType owned
    public bool[] storePurchasedPets;           // each M3Pet.PetType owned
    public bool[] storeActiveTiles;             // each TileData.TileType in play
    public int storeActiveBackgroundTile;       // -1 for none
    public int storeActivePet;                  // -1 for none

    // Quests
    public int currGoal;                        // M3QuestTracker.QuestID

    // The six potions a new player starts with (the ones StoreManager equips when not six are active)
    private static readonly TileData.TileType[] s_startingPotions =
    {
        TileData.TileType.BottleBlue,
        TileData.TileType.BottleGreen,
        TileData.TileType.BottlePurple,
        TileData.TileType.BottleRed,
        TileData.TileType.BottleWhite,
        TileData.TileType.BottleYellow
    };

    #region Events
    public static event EventHandler PrefsLoaded;
    protected virtual void OnPrefsLoaded()
    {
        if (PrefsLoaded != null)
        {
            PrefsLoaded(this, new EventArgs());
        }
    }
    #endregion

    private void Awake()
    {
        ReadPrefs();
        Match3.GameEnded += GameEnded;
    }

    private IEnumerator Start()
    {
        // wait a frame, so that every listener has subscribed in its own Start
        yield return null;
        OnPrefsLoaded();
    }

    private void OnDestroy()
    {
        Match3.GameEnded -= GameEnded;
    }

    private void ReadPrefs()
    {
        int numTiles = Enum.GetNames(typeof(TileData.TileType)).Length;
        int numBackTiles = Enum.GetNames(typeof(M3BackTile.BackTileType)).Length;
        int numPets = Enum.GetNames(typeof(M3Pet.PetType)).Length;

        saveExists = PlayerPrefsX.GetBool("saveExists", false, false);
        saveGold = PlayerPrefsX.GetInt("saveGold", 0, false);
        saveCrystals = PlayerPrefsX.GetInt("saveCrystals", 0, false);
        saveScore = PlayerPrefsX.GetInt("saveScore", 0, false);
        saveLevel = PlayerPrefsX.GetInt("saveLevel", 0, false);
        saveNumHearts = PlayerPrefsX.GetInt("saveNumHearts", 0, false);
        savePetLevel = PlayerPrefsX.GetInt("savePetLevel", 0, false);
        saveBoardTiles = PlayerPrefsX.GetIntArray("saveBoardTiles");
        saveBoardMarks = GetBoolArray("saveBoardMarks");
        saveCustTypes = PlayerPrefsX.GetIntArray("saveCustTypes");
        saveCustCollectedTiles = PlayerPrefsX.GetIntArray("saveCustCollectedTiles");
        saveCustTilesToCollect = PlayerPrefsX.GetIntArray("saveCustTilesToCollect");
        saveCustPatience = GetFloatArray("saveCustPatience");
        saveCustServed = GetBoolArray("saveCustServed");
        saveStoryModeActive = PlayerPrefsX.GetBool("saveStoryModeActive", false, false);
        saveStoryTimerMax = PlayerPrefsX.GetFloat("saveStoryTimerMax", 0f, false);
        saveStoryTimerRed = PlayerPrefsX.GetFloat("saveStoryTimerRed", 0f, false);
        saveStoryTimerCur = PlayerPrefsX.GetFloat("saveStoryTimerCur", 0f, false);
        currentStoryLevel = PlayerPrefsX.GetInt("currentStoryLevel", 0, false);
        currentStoryCustomersServed = PlayerPrefsX.GetInt("currentStoryCustomersServed", 0, false);

        saveStoryLevel = PlayerPrefsX.GetInt("saveStoryLevel", 0, false);
        saveStoryStars = PlayerPrefsX.GetIntArray("saveStoryStars");

        storeGold = PlayerPrefsX.GetInt("storeGold", 0, false);
        storeCrystals = PlayerPrefsX.GetInt("storeCrystals", 0, false);
        storePurchasedTiles = PlayerPrefsX.GetIntArray("storePurchasedTiles");
        storePurchasedBackgroundTiles = GetBoolArray("storePurchasedBackgroundTiles");
        storePurchasedPets = GetBoolArray("storePurchasedPets");
        storeActiveTiles = GetBoolArray("storeActiveTiles");
        storeActiveBackgroundTile = PlayerPrefsX.GetInt("storeActiveBackgroundTile", (int)M3BackTile.BackTileType.NormalDarkBrown, false);
        storeActivePet = PlayerPrefsX.GetInt("storeActivePet", (int)M3Pet.PetType.Dragon, false);

        currGoal = PlayerPrefsX.GetInt("currGoal", 1, false); // don't start on Q00_NoQuest

        // A new player owns and uses the six starting potions, the plain back tile and the dragon
        if (0 == storePurchasedTiles.Length)
        {
            storePurchasedTiles = new int[numTiles];
            foreach (TileData.TileType potion in s_startingPotions)
            {
                storePurchasedTiles[(int)potion] = 1;
            }
        }
        if (0 == storeActiveTiles.Length)
        {
            storeActiveTiles = new bool[numTiles];
            foreach (TileData.TileType potion in s_startingPotions)
            {
                storeActiveTiles[(int)potion] = true;
            }
        }
        if (0 == storePurchasedBackgroundTiles.Length)
        {
            storePurchasedBackgroundTiles = new bool[numBackTiles];
            storePurchasedBackgroundTiles[(int)M3BackTile.BackTileType.NormalDarkBrown] = true;
        }
        if (0 == storePurchasedPets.Length)
        {
            storePurchasedPets = new bool[numPets];
            storePurchasedPets[(int)M3Pet.PetType.Dragon] = true;
        }
    }

    public void WritePrefs()
    {
        PlayerPrefsX.SetBool("saveExists", saveExists, false);
        PlayerPrefsX.SetInt("saveGold", saveGold, false);
        PlayerPrefsX.SetInt("saveCrystals", saveCrystals, false);
        PlayerPrefsX.SetInt("saveScore", saveScore, false);
        PlayerPrefsX.SetInt("saveLevel", saveLevel, false);
        PlayerPrefsX.SetInt("saveNumHearts", saveNumHearts, false);
        PlayerPrefsX.SetInt("savePetLevel", savePetLevel, false);
        SetIntArray("saveBoardTiles", saveBoardTiles);
        SetBoolArray("saveBoardMarks", saveBoardMarks);
        SetIntArray("saveCustTypes", saveCustTypes);
        SetIntArray("saveCustCollectedTiles", saveCustCollectedTiles);
        SetIntArray("saveCustTilesToCollect", saveCustTilesToCollect);
        SetFloatArray("saveCustPatience", saveCustPatience);
        SetBoolArray("saveCustServed", saveCustServed);
        PlayerPrefsX.SetBool("saveStoryModeActive", saveStoryModeActive, false);
        PlayerPrefsX.SetFloat("saveStoryTimerMax", saveStoryTimerMax, false);
        PlayerPrefsX.SetFloat("saveStoryTimerRed", saveStoryTimerRed, false);
        PlayerPrefsX.SetFloat("saveStoryTimerCur", saveStoryTimerCur, false);
        PlayerPrefsX.SetInt("currentStoryLevel", currentStoryLevel, false);
        PlayerPrefsX.SetInt("currentStoryCustomersServed", currentStoryCustomersServed, false);

        PlayerPrefsX.SetInt("saveStoryLevel", saveStoryLevel, false);
        SetIntArray("saveStoryStars", saveStoryStars);

        PlayerPrefsX.SetInt("storeGold", storeGold, false);
        PlayerPrefsX.SetInt("storeCrystals", storeCrystals, false);
        SetIntArray("storePurchasedTiles", storePurchasedTiles);
        SetBoolArray("storePurchasedBackgroundTiles", storePurchasedBackgroundTiles);
        SetBoolArray("storePurchasedPets", storePurchasedPets);
        SetBoolArray("storeActiveTiles", storeActiveTiles);
        PlayerPrefsX.SetInt("storeActiveBackgroundTile", storeActiveBackgroundTile, false);
        PlayerPrefsX.SetInt("storeActivePet", storeActivePet, false);

        PlayerPrefsX.SetInt("currGoal", currGoal, false);
    }

    /// <summary>
    /// Takes the game in progress when Match3 ends a game that is not over,
    /// as Match3.RestoreGame and ContinueGame read it back.
    /// Gold and crystals are taken by the keepers; Match3 sets saveExists and writes.
    /// </summary>
    private void GameEnded(object sender, EventArgs e)
    {
        Match3 m3 = sender as Match3;
        GameEndedArgs args = e as GameEndedArgs;
        if (null == m3 || m3.prefHelper != this || null == args || args.gameOver || !m3.GridExists())
        {
            return;
        }

        // a cell or customer caught empty (between a destroy and the refill) keeps the first order's colour
        TileData[] orders = m3.activeCustomers;
        int emptyType = (0 < orders.Length) ? (int)orders[0].type : 0;

        saveBoardTiles = new int[m3.rows * m3.cols];
        saveBoardMarks = new bool[m3.rows * m3.cols];
        for (int r = 0; r < m3.rows; r++)
        {
            for (int c = 0; c < m3.cols; c++)
            {
                GridSpace gridSpace = m3.GetGridSpace(r, c);
                int boardI = (r * m3.cols) + c;
                saveBoardTiles[boardI] = (null != gridSpace.TileType) ? (int)gridSpace.TileType.type : emptyType;
                saveBoardMarks[boardI] = gridSpace.IsMarkedOrMarking;
            }
        }

        M3Customer[] customers = m3.customers;
        saveCustTypes = new int[customers.Length];
        saveCustCollectedTiles = new int[customers.Length];
        saveCustTilesToCollect = new int[customers.Length];
        saveCustPatience = new float[customers.Length];
        saveCustServed = new bool[customers.Length];
        for (int customerI = 0; customerI < customers.Length; customerI++)
        {
            M3Customer customer = customers[customerI];
            saveCustTypes[customerI] = (null != customer.selected) ? (int)customer.selected.type : emptyType;
            saveCustCollectedTiles[customerI] = customer.collectedTiles;
            saveCustTilesToCollect[customerI] = customer.tilesToCollect;
            saveCustPatience[customerI] = customer.patience;
            saveCustServed[customerI] = customer.served;
        }

        saveScore = m3.scoreKeeper.score;
        saveLevel = M3Customer.levelsComplete;
        saveNumHearts = m3.heartMeter.numHearts;
        savePetLevel = (null != m3.currPet) ? (m3.currPet.Level * m3.currPet.levelScore) + m3.currPet.Fill : 0;

        saveStoryModeActive = m3.storyMode;
        saveStoryTimerMax = m3.timeKeeper.timeLimit;
        saveStoryTimerRed = m3.timeKeeper.timeColor2;
        saveStoryTimerCur = m3.timeKeeper.TimeLeft;
        currentStoryLevel = StoryLevelItem.selectedLevel;
        currentStoryCustomersServed = M3Customer.customersServedLastGame;
    }

    // Bool arrays are kept as int arrays of 0 and 1
    private static bool[] GetBoolArray(string key)
    {
        int[] ints = PlayerPrefsX.GetIntArray(key);
        bool[] values = new bool[ints.Length];
        for (int i = 0; i < ints.Length; i++)
        {
            values[i] = (0 != ints[i]);
        }
        return values;
    }

    private static void SetBoolArray(string key, bool[] values)
    {
        int[] ints = new int[(null != values) ? values.Length : 0];
        for (int i = 0; i < ints.Length; i++)
        {
            ints[i] = values[i] ? 1 : 0;
        }
        PlayerPrefsX.SetIntArray(key, ints);
    }

    private static void SetIntArray(string key, int[] values)
    {
        PlayerPrefsX.SetIntArray(key, (null != values) ? values : new int[0]);
    }

    // Float arrays are kept as string arrays, written so they read back exactly
    private static float[] GetFloatArray(string key)
    {
        string[] strings = PlayerPrefsX.GetStringArray(key);
        float[] values = new float[strings.Length];
        for (int i = 0; i < strings.Length; i++)
        {
            float.TryParse(strings[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
        }
        return values;
    }

    private static void SetFloatArray(string key, float[] values)
    {
        string[] strings = new string[(null != values) ? values.Length : 0];
        for (int i = 0; i < strings.Length; i++)
        {
            strings[i] = values[i].ToString("R", CultureInfo.InvariantCulture);
        }
        PlayerPrefsX.SetStringArray(key, strings);
    }
}
