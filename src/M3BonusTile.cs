using UnityEngine;

/// <summary>
/// A back tile which, whenever marked, awards bonus points
/// (the amount depends on the index within the list).
/// </summary>
public class M3BonusTile : M3BackTile
{
    /// <summary>
    /// The different amounts of bonuses to be awarded, in order for each component
    /// on this GameObject.
    /// </summary>
    public int[]     bonusAmounts = null;
	/// <summary>
	/// Point animations, which will be used if specified. Can be null.
	/// </summary>
	public Texture[] bonusTextures = null;
	
    /// <summary>
    /// Index into the bonus amounts for the next value to award.
    /// </summary>
    private int      m_nextBonus = 0;


    /// <summary>
    /// Restarts the bonus sequence at the first amount.
    /// </summary>
    public override void Cleanup()
    {
        m_nextBonus = 0;
    }

    public override void ProcessAllMarked(Match3 match3)
    {
        // A null or empty list awards nothing, which also keeps the modulo below away from a zero
        // length.
        if (null != bonusAmounts && m_nextBonus < bonusAmounts.Length)
        {
			// Textures are optional per index; an index past the end of the textures uses no
			// animation.
			if( null != bonusTextures && m_nextBonus < bonusTextures.Length )
			{
            	AwardBonusArgs.GiveBonus(this, bonusAmounts[m_nextBonus], 0, 0, bonusTextures[m_nextBonus]);
			}
			else
			{
				AwardBonusArgs.GiveBonus(this, bonusAmounts[m_nextBonus], 0, 0, null);
			}
            // Wraps around, so with three amounts the order is 0, 1, 2, 0 and so on.
            m_nextBonus = (m_nextBonus + 1) % bonusAmounts.Length;
        }
    }
}
