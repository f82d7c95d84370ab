using UnityEngine;

public class TileData : MonoBehaviour
{
	/// <summary>
	/// Unity stores enum fields as numbers, so reordering changes saved values. IsBasicTile needs
	/// the plain bottles first, ending at BottleYellow.
	/// </summary>
	public enum TileType
	{
		BottleBlack,
		BottleBlue,
		BottleBrown,
		BottleGreen,
		BottleOrange,
		BottlePurple,
		BottleRed,
		BottleWhite,
		BottleYellow,
		Heart,
		HeartGold,
		HeartSilver,
		GoldBagLarge,
		GoldBagSmall,
		Snowflake,
		Star,
		X2,
		X3,
		Candy,
		GoldBottleBlack,
		GoldBottleBlue,
		GoldBottleBrown,
		GoldBottleGreen,
		GoldBottleOrange,
		GoldBottlePurple,
		GoldBottleRed,
		GoldBottleWhite,
		GoldBottleYellow,
		LightningBolt,
		Cookie,
		HotChocolate,
        SilverSnowflake,
        GoldSnowflake,
        FireCrystal,            // as in oven
		BottleBigfoot,          // story mode pieces
		BottleSquire,
		BottleFarmer
	};

	public TileType type = TileType.BottleBlack;
	public bool clickTapActivate = false;
	public M3AudioClip activateSound;
	public GameObject activateEffect;
	
    private M3CustomerData activeColorCustomer;
	public M3CustomerData customer { get { return activeColorCustomer; } }
	
	public M3CustomerData primaryCustomer;
	public M3CustomerData altCustomer;      // Pish party alt customer AND story mode alt customer
	public int minStoryModeLevel;           // only used when story mode is active - use GetWeight below

    public int weight = 100;                // Used for tile order weights when making random choices
    /// <summary>
    /// storyAltWeight applies only in story mode and only when positive. 0 falls back to weight.
    /// </summary>
    public int GetWeight(bool bStoryModeActive)
    {
        return ((bStoryModeActive && (0 < storyAltWeight)) ? storyAltWeight : weight);
    }
	public GameObject colorBar;
	
	public Material completeItem;

    public bool limited = false;        // Cannot drop this anymore, remove from local pool
    public int storyAltWeight = 0;      // Different weights for items when story mode is on
    private int m_cachedLimit = 0;      // for returning last good value if story mode turns off midlevel w/orders active

    public bool canGenerate { get; set; }       // there are actually tiles in the world that exist, but are not part of
												//	the next tile gen pool. Don' generate them in our list.

    public int limit { get; set; }              // Maximum number of this tile that can be dropped in a game.

    public TileData tileTemplate { get; set; }  // this is a tile sitting in the world. It has a reference back to the 
												//	tile in the prefab template (me) for its generation limits.

    public bool selected { get; set; }          // this tile has been selected by touch, don't use it in a 3-match (yet).

    public bool IsBasicTile()                   // Only the plain bottles count as basic tiles
    {
        return (type <= TileType.BottleYellow);
    }

    public void CacheLimit()
    {
        m_cachedLimit = limit;
    }

    public void RestoreLimit()
    {
        limit = m_cachedLimit;
    }

	/// <summary>
	/// Tiles start hidden and unclickable. tileTemplate points at itself until a copy is given its
	/// template.
	/// </summary>
	void Awake()
	{
		collider.enabled = false;
		renderer.enabled = false;
		Match3.ClearEffect(gameObject);
		activeColorCustomer = primaryCustomer;
		tileTemplate = this;
	}
	
	/// <summary>
	/// Resets to primary first, so a tile set up again after alt mode does not keep the alt
	/// customer.
	/// </summary>
	public virtual void Setup(Match3 m3)
	{
		activeColorCustomer = primaryCustomer;
		if (altCustomer != null)
		{
			// The alt customer type indexes storeActiveTiles. Alt takes over when that flag is
			// set, or when the story level is at least minStoryModeLevel.
			int altIndex = (int)altCustomer.altCustomerType;
			if (m3.prefHelper.storeActiveTiles[altIndex] || 					// Pish Party story mode
                (m3.storyMode && StoryLevelItem.selectedLevel >= minStoryModeLevel))  // MOS Story mode
                activeColorCustomer = altCustomer;
		}
	}
	
	
	/// <summary>
	/// Sound and effect follow only a successful DoActivate. The effect needs an M3Suicide, and
	/// space.Tile must be set.
	/// </summary>
	public bool Activate(Match3 match3, int row, int col, GridSpace space)
	{
		if (DoActivate(match3, row, col, space))
		{
			match3.PlaySound(activateSound);
			if (null != activateEffect)
			{
				GameObject goEffect = Instantiate(activateEffect) as GameObject;
				goEffect.transform.position = space.Tile.transform.position;
				Match3.StartEffect(goEffect);
				M3Suicide suicide = goEffect.GetComponent<M3Suicide>();
				// Lifetime scales with animation speed. Example: 2 seconds at modifier 1.25 lasts
				// 1.6.
				suicide.lifetime /= match3.animSpeedModifier;
				suicide.enabled = true;
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// By default a tile activates whenever clickTapActivate is set, with no further action.
	/// </summary>
	protected virtual bool DoActivate(Match3 match3, int row, int col, GridSpace space)
	{
		return clickTapActivate;
	}
}
