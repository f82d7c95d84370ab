using UnityEngine;

/// <summary>
/// Counts events within one game and raises AchievementEarned once when each threshold is reached.
/// All counters and flags reset on GameStarted.
/// </summary>
public class M3AchievementTracker : MonoBehaviour
{
    public enum AchievementID { MatchMaker = 0, MasterMatcher, MatchCrazy, FourEyes, HotBreath, HeartThrob, ServiceWithASmile, SpeedyDelivery, EmployeeOfTheMonth, Open24Hours, TileTurner }
	
    /// <summary>
    /// An event that gets fired when an achievement has been earned.
    /// </summary>
    public static event System.EventHandler AchievementEarned;
    protected virtual void OnAchievementEarned(AchievementID aID)
    {
        // The log uses a one-based number, so MatchMaker is reported as #1.
        Debug.Log("Completed Achievement #" + (1 + (int)aID) );

        if (AchievementEarned != null)
        {
            AchievementEarned(this, new AchievementEarnedArgs(aID));
        }
    }

    /// <summary>
    /// Subscribes to various events.
    /// </summary>
    void Start()
    {
        // The events are static, so each handler must be removed in OnDestroy. Removing a freshly
        // created delegate works because delegates compare equal by target and method.
        Match3.GameStarted += new System.EventHandler(GameStarted);
        Match3.MatchMade += new System.EventHandler(MatchMade);
		Match3.FlippedBackground += new System.EventHandler(FlippedBackground);
        M3Pet.Filled += new System.EventHandler(PetFilled);
        M3HeartMeter.Filled += new System.EventHandler(HeartFilled);
        M3Customer.ItemDelivered += new System.EventHandler(ItemDelivered);
        M3Customer.WaveEnded += new System.EventHandler(WaveEnded);
    }

    /// <summary>
    /// Unsubscribes from subscribed events.
    /// </summary>
    void OnDestroy()
    {
        Match3.GameStarted -= new System.EventHandler(GameStarted);
        Match3.MatchMade -= new System.EventHandler(MatchMade);
		Match3.FlippedBackground -= new System.EventHandler(FlippedBackground);
        M3Pet.Filled -= new System.EventHandler(PetFilled);
        M3HeartMeter.Filled -= new System.EventHandler(HeartFilled);
        M3Customer.ItemDelivered -= new System.EventHandler(ItemDelivered);
        M3Customer.WaveEnded -= new System.EventHandler(WaveEnded);
    }

    private int m_matchesMade = 0;


    private int m_consecutiveMatch4s = 0;
    private bool m_filledDF = false;
    private bool m_filledHeart = false;


    private int m_servedCustomers = 0;


    private int m_consecutiveFullHearts = 0;
	
	private bool m_flippedGrid = false;
	
    /// <summary>
    /// Resets achievement tracking for new game.
    /// </summary>
    void GameStarted(System.Object sender, System.EventArgs e)
    {
        m_matchesMade = 0;
        m_consecutiveMatch4s = 0;
        m_filledDF = false;
        m_filledHeart = false;
        m_servedCustomers = 0;
        m_consecutiveFullHearts = 0;
		m_flippedGrid = false;
    }

    /// <summary>
    /// Tracks matches and sending off achievements.
    /// </summary>
    void MatchMade(System.Object sender, System.EventArgs e)
    {
        m_matchesMade++;
        // Exact equality means each match-count tier fires once per game. Counting continues past
        // 500 with no further award.
        if (m_matchesMade == 10)
        {
            OnAchievementEarned(AchievementID.MatchMaker);
        }
        else if (m_matchesMade == 100)
        {
            OnAchievementEarned(AchievementID.MasterMatcher);
        }
        else if (m_matchesMade == 500)
        {
            OnAchievementEarned(AchievementID.MatchCrazy);
        }

        // MatchMade must be raised with MatchMadeArgs; any other args type makes the cast null and
        // this line throws.
        if (4 <= (e as MatchMadeArgs).size)
        {
            m_consecutiveMatch4s++;
            // Fires on the third match of size 4 or more in a row, e.g. sizes 4, 5, 4. Further
            // large matches do not fire again until a smaller match resets the streak.
            if (m_consecutiveMatch4s == 3)
            {
                OnAchievementEarned(AchievementID.FourEyes);
            }
        }
        else
        {
            m_consecutiveMatch4s = 0;
        }
    }
    
	
	/// <summary>
    /// Tracks if the grid background has been flipped.
    /// </summary>
	void FlippedBackground( object sender, System.EventArgs e)
	{
		// The flag makes TileTurner fire only on the first flip of a game.
		if (false == m_flippedGrid)
        {
			OnAchievementEarned(AchievementID.TileTurner);
			m_flippedGrid = true;
        }
	}
	
    /// <summary>
    /// Tracks if the DF has been filled.
    /// </summary>
    void PetFilled(System.Object sender, System.EventArgs e)
    {
        if (false == m_filledDF)
        {
            OnAchievementEarned(AchievementID.HotBreath);
            m_filledDF = true;
        }
    }

    /// <summary>
    /// Tracks if the heart meter has been filled.
    /// </summary>
    void HeartFilled(System.Object sender, System.EventArgs e)
    {
        if (false == m_filledHeart)
        {
            OnAchievementEarned(AchievementID.HeartThrob);
            m_filledHeart = true;
        }
    }


    /// <summary>
    /// Track the number of customers the player has served, with hearts.
    /// </summary>
    void ItemDelivered(System.Object sender, System.EventArgs e)
    {
        ItemDeliveredArgs args = e as ItemDeliveredArgs;
        // Deliveries earning no hearts neither count nor reset the total.
        if (0 < args.numHearts)
        {
            m_servedCustomers++;

            if (m_servedCustomers == 20)
            {
                OnAchievementEarned(AchievementID.ServiceWithASmile);
            }
            else if (m_servedCustomers == 50)
            {
                OnAchievementEarned(AchievementID.SpeedyDelivery);
            }
        }
    }

    /// <summary>
    /// Tracks if the player finished 4 waves in a row with at least
    /// 4 hearts each.
    /// </summary>
    void WaveEnded(System.Object sender, System.EventArgs e)
    {
        // Needs four waves in a row whose lowest heart count is at least 4; any weaker wave
        // restarts the streak at zero.
        if (4 <= (e as WaveEndedArgs).minHearts)
        {
            m_consecutiveFullHearts++;
            if (m_consecutiveFullHearts == 4)
            {
                OnAchievementEarned(AchievementID.EmployeeOfTheMonth);
            }
        }
        else
        {
            m_consecutiveFullHearts = 0;
        }
    }
}
