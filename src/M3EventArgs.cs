/*
 * Defines the EventArgs payloads the match-3 game raises for destroyed tiles, matches, combos,
 * chains, game end, deliveries, wave end, hints, pets, pauses, achievements, quests and awards.
 * Each constructor copies its arguments into private fields that read-only properties expose, so a
 * payload cannot be changed after it is built. AwardBonusArgs, AwardHeartArgs, AddPatienceArgs and
 * PausedArgs also own a static event and a static helper that builds the payload and raises it
 * only when a handler is subscribed, so any sender can broadcast without a reference to its
 * listeners. Handlers receive plain EventArgs and cast back, as M3GoldKeeper does with "as".
 */
using System;
using UnityEngine;

/// <summary>
/// Base class for passing event data from Match3
/// </summary>
public class TileDestroyedArgs : EventArgs 
{
	/// <summary>
	/// Records how a tile left the board; CanCollect is derived from it.
	/// </summary>
	public enum DestroyType
	{
		Matched,
		Activated,
		Removed,
		PetDestroyed,
		OtherDestroyed
	}
	
	public TileDestroyedArgs(int row_, int col_, TileData tileType_, GridSpace space_, DestroyType destroyType_)
	{
		m_row = row_;
		m_col = col_;
		m_tileType = tileType_;
		m_space = space_;
		m_destroyType = destroyType_;
	}
	
	public int row { get { return m_row; } }
  	public int col { get { return m_col; } }
	public TileData tileType { get { return m_tileType; } }
	public GridSpace space { get { return m_space; } }
	public DestroyType destroyType { get { return m_destroyType; } }
	/// <summary>
	/// True for Matched, PetDestroyed and OtherDestroyed; Activated and Removed tiles give false,
	/// so a consumer gating collection on this skips those two.
	/// </summary>
	public bool CanCollect { get { return DestroyType.Matched == destroyType || DestroyType.PetDestroyed == destroyType || DestroyType.OtherDestroyed == destroyType; } }
	
	private int m_row = 0;
	private int m_col = 0;
	/// <summary>
	/// Holds a TileData reference, not a TileData.TileType value.
	/// </summary>
	private TileData m_tileType;
	private GridSpace m_space = null;
	private DestroyType m_destroyType;
}

/// <summary>
/// M3GoldKeeper pays gold only for size 3 and above, scaled by chain, where chain 0 picks the first
/// scale.
/// </summary>
public class MatchMadeArgs : EventArgs
{
	public MatchMadeArgs(int row_, int col_, bool horizontal_, int size_, int chain_)
	{
		m_row = row_;
		m_col = col_;
		m_horizontal = horizontal_;
		m_size = size_;
		m_chain = chain_;
	}
	
	public int row { get { return m_row; } }
	public int col { get { return m_col; } }
	public bool horizontal { get { return m_horizontal; } }
	public int size { get { return m_size; } }
	public int chain { get { return m_chain; } }
	
	private int m_row = 0;
	private int m_col = 0;
	private bool m_horizontal = false;
	private int m_size = 0;
	private int m_chain = 0;
}

/// <summary>
/// M3GoldKeeper reads size as 2, 3, or 4 and above, and scales the reward by chain.
/// </summary>
public class ComboMadeArgs : EventArgs
{
	public ComboMadeArgs(int size_, int chain_)
	{		
		m_size = size_;
		m_chain = chain_;
	}
	
	public int size { get { return m_size; } }
	public int chain { get { return m_chain; } }
	
	private int m_size = 0;
	private int m_chain = 0;
}

/// <summary>
/// Carries only a size; ChainEndArgs has the same shape but is a separate type, so handlers can
/// tell the two apart with "as".
/// </summary>
public class ChainMadeArgs : EventArgs
{
	public ChainMadeArgs(int size_)
	{
		m_size = size_;
	}
	
	public int size { get { return m_size; } }
	
	private int m_size = 0;
}

public class ChainEndArgs : EventArgs
{
	public ChainEndArgs(int size_)
	{		
		m_size = size_;
	}
	
	public int size { get { return m_size; } }
	
	private int m_size = 0;
}

public class GameEndedArgs : EventArgs
{
	public GameEndedArgs(bool gameOver_)
	{
		m_gameOver = gameOver_;
	}
	
	public bool gameOver { get { return m_gameOver; } }
	
	private bool m_gameOver = false;
}

/// <summary>
/// M3GoldKeeper dereferences customer to read paysWithCrystals, so that listener needs it to be
/// non-null.
/// </summary>
public class ItemDeliveredArgs : EventArgs
{
	public ItemDeliveredArgs(int numHearts_, M3Customer customer_, M3CustomerData customerData_)
	{
		m_numHearts = numHearts_;
		m_customer = customer_;
		m_customerData = customerData_;
	}
	
	public int numHearts { get { return m_numHearts; } }
	public M3Customer customer { get { return m_customer; } }
	public M3CustomerData customerData { get { return m_customerData; } }
	
	private int m_numHearts = 0;
	private M3Customer m_customer;
	private M3CustomerData m_customerData;
}

/// <summary>
/// M3GoldKeeper pays a wave bonus only when minHearts is at least 1; 4 or more all map to the same
/// bonus.
/// </summary>
public class WaveEndedArgs : EventArgs
{
	public WaveEndedArgs(int numServed_, int minHearts_)
	{
		m_numServed = numServed_;
		m_minHearts = minHearts_;
	}
	
	public int numServed { get { return m_numServed; } }
	public int minHearts { get { return m_minHearts; } }
	
	private int m_numServed = 0;
	private int m_minHearts = 0;
}

public class HintActiveArgs : EventArgs
{
	/// <summary>
	/// Takes horizontal before dir, while the fields store dir first; callers must follow this
	/// parameter order.
	/// </summary>
	public HintActiveArgs(int row, int col, bool horizontal, int dir)
	{
		m_row = row;
		m_col = col;
		m_dir = dir;
		m_horizontal = horizontal;
	}
	
	public int row { get { return m_row; } }
	public int col { get { return m_col; } }
	public int dir { get { return m_dir; } }
	public bool horizontal { get { return m_horizontal; } }
	
	private int m_row = 0;
	private int m_col = 0;
	private int m_dir = 0;
	private bool m_horizontal = false;
}

public class AwardBonusArgs : EventArgs
{
	/// <summary>
	/// A static event outlives any instance, so subscribers such as M3GoldKeeper must remove
	/// themselves in OnDestroy or they keep being called.
	/// </summary>
	public static event EventHandler AwardBonus;
	public static void GiveBonus(object sender, int points_, int gold_, int crystals_, Texture popupTexture_)
	{
		 // Raising a static event with no subscribers would throw a NullReferenceException, so the
		 // payload is built only when someone listens.
		 if (null != AwardBonus) {
			AwardBonus(sender, new AwardBonusArgs(points_, gold_, crystals_, popupTexture_));
	    }
	}
	
	public AwardBonusArgs(int points_, int gold_, int crystals_, Texture popupTexture_)
	{
		m_points = points_;
		m_gold = gold_;
		m_crystals = crystals_;
		m_popupTexture = popupTexture_;
	}
	
	public int points { get { return m_points; } }
	public int gold { get { return m_gold; } }
	public int crystals { get { return m_crystals; } }
	public Texture popupTexture { get { return m_popupTexture; } }
	
	private int m_points = 0;
	private int m_gold = 0;
	private int m_crystals = 0;
	private Texture m_popupTexture = null;
}

public class AwardHeartArgs : EventArgs
{
	public static event EventHandler AwardHeart;
	/// <summary>
	/// M3HeartMeter uses amount only when percent is 0 or less; a positive percent replaces amount
	/// with a share of its capacity.
	/// </summary>
	public static void GiveHeart(object sender, int amount_, float percent_)
	{
		if (null != AwardHeart) {
			AwardHeart(sender, new AwardHeartArgs(amount_, percent_));
	    }
	}
	
	public AwardHeartArgs(int amount_, float percent_)
	{
		m_amount = amount_;
		m_percent = percent_;
	}

	public int amount { get { return m_amount; } }
	public float percent { get { return m_percent; } }
	
	private int m_amount = 0;
	private float m_percent;
}

public class AddPatienceArgs : EventArgs
{
	public static event EventHandler AddPatience;
	/// <summary>
	/// M3HeartMeter sends 4 here when the full bar is used, whatever its own capacity.
	/// </summary>
	public static void GivePatience(object sender, int numHearts_)
	{
		if (null != AddPatience) {
			AddPatience(sender, new AddPatienceArgs(numHearts_));
	    }
	}
	
	public AddPatienceArgs(int numHearts_)
	{
		m_numHearts = numHearts_;
	}

	public int numHearts { get { return m_numHearts; } }
	
	private int m_numHearts = 0;
}

public class AchievementEarnedArgs : EventArgs
{
	/// <summary>
	/// Carries the earned achievement's identifier only.
	/// </summary>
	public AchievementEarnedArgs(M3AchievementTracker.AchievementID id_)
	{
		m_id = id_;
	}

	public M3AchievementTracker.AchievementID id { get { return m_id; } }
	
	private M3AchievementTracker.AchievementID m_id;
}

/// <summary>
/// Carries the completed quest's identifier only.
/// </summary>
public class QuestCompleteArgs : EventArgs
{
	public QuestCompleteArgs(M3QuestTracker.QuestID id_)
	{
		m_id = id_;
	}

	public M3QuestTracker.QuestID id { get { return m_id; } }
	
	private M3QuestTracker.QuestID m_id;
}

public class UsedPetArgs : EventArgs
{
	/// <summary>
	/// Bundles the pet used, its level and the board cell it targeted.
	/// </summary>
	public UsedPetArgs(M3Pet pet_, int level_, int row_, int col_)
	{
		m_pet = pet_;
		m_level = level_;
		m_row = row_;
		m_col = col_;
	}

	public M3Pet pet { get { return m_pet; } }
	public int level { get { return m_level; } }
	public int row { get { return m_row; } }
	public int col { get { return m_col; } }
	
	private M3Pet m_pet;
	private int m_level;
	private int m_row;
	private int m_col;
}

public class PausedArgs : EventArgs
{
	public static event EventHandler Paused;
	/// <summary>
	/// Broadcasts the new pause state to every subscriber of Paused.
	/// </summary>
	public static void SendPaused(object sender, bool paused_)
	{
		if (null != Paused) {
			Paused(sender, new PausedArgs(paused_));
	    }
	}
	
	public PausedArgs(bool paused_)
	{
		m_paused = paused_;
	}

	public bool paused { get { return m_paused; } }
	
	private bool m_paused = false;
}
