/*
 * Tracks progress toward one saved quest goal and a set of achievements during a match-3 round by
 * listening to static game events. PrefHelper.currGoal is the saved goal index. PrefsLoaded and
 * GameStarted copy it into m_currGoal, and AwardQuestRewards or SkipQuest advance it, wrapping
 * past Q00_NoQuest. During a round the handlers raise per-round counters and call CompleteQuest,
 * which sets currGoalComplete only when the milestone matches the current goal. When GameEnded
 * reports game over with the flag set, QuestCompleted is raised and an analytics event is sent;
 * rewards are granted only when AwardQuestRewards is called separately.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// <para>Quest tracker class that is attached to the UI panel.</para>
/// 
/// <para>To add a new quest:</para>
/// <para>1.  Go into Globals and QuestData to create a new label.</para>
/// <para>2.  Add a new ID entry below on the first enum.</para>
/// <para>3.  Go into file attached to the UI panel and attach functions to the events you need.</para>
/// <para>You will need to store things as private ints in order to check for them.</para>
/// </summary>
public class M3QuestTracker : MonoBehaviour
{
    /// <summary>
    /// Holds the saved goal index and the crystal and gold balances that rewards and skips change;
    /// it must be assigned before any handler or reward method runs.
    /// </summary>
    public PrefHelper prefHelper;
    /// <summary>The cost of a Quest Skip item</summary>
    public int questSkipCost;
    /// <remarks>
    /// <para>If you add a new quest or reorder, you need to add it here.</para>
    /// </remarks>
	public QuestInfo[] quests;

    #region Quest Data

    /// <summary>
    /// Each member's name is also the key passed to Language.Get for its description. Its integer
    /// value is both the saved prefHelper.currGoal and the index into quests, so members must stay
    /// consecutive from 0 and the quests array must follow the same order.
    /// </summary>
    public enum QuestID
    {
        /// <summary>
        /// Zero means no active goal: hasGoal is false, and the wraparound in AwardQuestRewards and
        /// SkipQuest jumps from the last member back to 1, skipping this one.
        /// </summary>
        Q00_NoQuest = 0,
        Q01_10K,
        Q02_3Yellow,
        Q03_6Full, // six happy customers in a row
        Q04_UsePet,
        Q05_FillHeart,
        Q06_2Special,
        Q07_9Full, // nine happy customers
        Q08_25K,
        Q09_3Green,
        Q10_FillPet,
        Q11_UseBrown,
        Q12_12Full,
        Q13_4White,
        Q14_UseBackground,
        Q15_35K,
        Q16_4Purple,
        Q17_3Special,
        Q18_NewPet, // buy an upgraded pet
        Q19_20Customers,
        Q20_FillPet3,
        Q21_FlipBackground,
        Q22_40K,
        Q23_UseOrange,
        Q24_FillHeart3,
        Q25_4Red,
        Q26_35KNoPet,
        Q27_15Full, // fifteen happy customers
        Q28_25Customers,
        Q29_50K,
        Q30_UseBlack,
        Q31_FillPet5,
        Q32_4Yellow
    };

    /// <summary>
    /// Serializable so the quests array can be filled in the Unity inspector; the reward getters
    /// look entries up by array position, so id is not used to find them.
    /// </summary>
    [Serializable]
    public class QuestInfo
    {
        public QuestID id;
        public int goldReward;
        public int crystalReward;
    }
    #endregion

    #region Event Handling

    /// <summary>
    /// Static, so subscribers hear completions from any tracker instance; it is raised only from
    /// GameEnded, with QuestCompleteArgs built from m_currGoal.
    /// </summary>
    public static event EventHandler QuestCompleted;
    protected virtual void OnQuestCompleted()
    {
        if (null != QuestCompleted)
        {
            QuestCompleted(this, new QuestCompleteArgs(m_currGoal));
        }
    }
    #endregion

    public bool hasGoal { get { return m_currGoal != QuestID.Q00_NoQuest; } }
    /// <summary>
    /// Indexes quests by the goal's integer value, so the array needs an entry at every index up to
    /// the current goal or this throws IndexOutOfRangeException.
    /// </summary>
    public int currGoldReward { get { return quests[(int)m_currGoal].goldReward; } }
    public int currCrystalReward { get { return quests[(int)m_currGoal].crystalReward; } }
    /// <summary>
    /// Returns an empty string when no goal is set; otherwise the enum member name, such as
    /// Q01_10K, is the lookup key.
    /// </summary>
    public string currGoalDescription { get { return hasGoal ? Language.Get(m_currGoal.ToString()) : string.Empty; } }
    private QuestID m_currGoal;
    /// <summary>
    /// Set true by CompleteQuest during a round and set back to false by PrefsLoaded, GameStarted
    /// and AwardQuestRewards.
    /// </summary>
    public bool currGoalComplete;

    /// <summary>Called when the Match3 object is created</summary>
    private void Start()
    {
        // The events are static, so these subscriptions outlive any single round; OnDestroy
        // removes each one so a destroyed tracker stops receiving them.
        PrefHelper.PrefsLoaded += new System.EventHandler(this.PrefsLoaded);
        Match3.GameStarted += new System.EventHandler(this.GameStarted);
        Match3.GameEnded += new System.EventHandler(this.GameEnded);
        M3ScoreKeeper.ScoreUpdated += new System.EventHandler(this.ScoreUpdated);
        Match3.FlippedBackground += new System.EventHandler(this.FlippedBackground);
        Match3.MatchMade += new System.EventHandler(this.MatchMade);
        M3Pet.Filled += new System.EventHandler(this.PetFilled);
        M3Pet.UsedPet += new System.EventHandler(this.UsedPet);
        M3HeartMeter.Filled += new System.EventHandler(this.HeartFilled);
        M3Customer.ItemDelivered += new System.EventHandler(this.ItemDelivered);

        // When _Globals.isNookBuild is true, or no TapjoyHelpers object or component is found,
        // tapjoy stays null and every ActionCompleted call below is skipped by its null check.
        if (!_Globals.isNookBuild)
        {
            var goTapjoy = GameObject.Find("TapjoyHelpers");
            if (goTapjoy)
            {
                tapjoy = goTapjoy.GetComponent<TapjoyHelpers>();
            }
        }
        else
        {
            tapjoy = null;
        }
    }
	
    /// <summary>Called when the Match3 object is destroyed</summary>
    private void OnDestroy()
    {
        // Removing a newly built delegate works because C# delegates compare equal by target
        // object and method.
        PrefHelper.PrefsLoaded -= new System.EventHandler(this.PrefsLoaded);
        Match3.GameStarted -= new System.EventHandler(this.GameStarted);
        Match3.GameEnded -= new System.EventHandler(this.GameEnded);
        M3ScoreKeeper.ScoreUpdated -= new System.EventHandler(this.ScoreUpdated);
        Match3.FlippedBackground -= new System.EventHandler(this.FlippedBackground);
        Match3.MatchMade -= new System.EventHandler(this.MatchMade);
        M3Pet.Filled -= new System.EventHandler(this.PetFilled);
        M3Pet.UsedPet -= new System.EventHandler(this.UsedPet);
        M3HeartMeter.Filled -= new System.EventHandler(this.HeartFilled);
        M3Customer.ItemDelivered -= new System.EventHandler(this.ItemDelivered);
    }

    #region Achievement Processing
    /// <summary>
    /// AwardAchievement casts each value to int and hands it to
    /// OpenFeintController.UnlockAchievement, so the numbers, not the names, select the
    /// achievement.
    /// </summary>
    public enum achievements
    {
        // Found the game credits screen.
        FoundCreditsScreen = 1508992,
        // Make a match with 5 jars or more.
        Match5 = 1509012,
        // Serve 12 customers in a row without a locked heart.
        Serve12 = 1509002,
        // Found the magic doors and the Lackadaqueer Store.
        FindTheStore = 1509292,
        // Serve 4 red customers.
        Serve4Red = 1588862,
        // Serve 4 blue customers.
        Serve4Blue = 1588872,
        // Serve 3 green customers.
        Serve4Green = 1588882,
        // Flip the background 
        FlipTheBackground = 1588892,
        // Earn at least 10,000 gold in a round.
        Beat10000 = 1588902,
        // Earn at least 50,000 gold in a round.
        Beat50000 = 1588912,
        // Earn at least 200,000 gold in a round.
        Beat200000 = 1588922
    }

    #endregion

    private TapjoyHelpers tapjoy;

    private void MatchMade(object sender, EventArgs e)
    {
        // The hard cast assumes every MatchMade event carries MatchMadeArgs. A size of 5 or more
        // unlocks Match5 on every such match, not just the first.
        MatchMadeArgs args = (MatchMadeArgs)e;
        if (args.size >= 5)
        {
            AwardAchievement(achievements.Match5);

            //Trigger tapjoy event
            if (tapjoy)
            {
                tapjoy.ActionCompleted("Match5");
            }
        }
    }

    private void CompleteQuest(QuestID qID)
    {
        // Only the milestone for the current goal counts and any other qID is ignored, so handlers
        // can report every milestone without checking the goal. Nothing here clears the flag.
        if (m_currGoal != qID )
            return;
        currGoalComplete = true;
    }

    private void GameEnded(object sender, EventArgs e)
    {
        GameEndedArgs args = (GameEndedArgs)e;
        // Only a real game over checks the flag. The call with Q00_NoQuest sets it only when no
        // goal is active, so a player with no goal also reaches the completion event.
        if (args.gameOver)
        {
            CompleteQuest(QuestID.Q00_NoQuest);
            if (currGoalComplete)
            {
                OnQuestCompleted();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("Goal ID", m_currGoal.ToString());
                FlurryManager.ReportEvent("Goal Complete", parameters);
            }
        }
    }

    public void AwardQuestRewards()
    {
        // Both rewards are read before advancing, since the getters index quests by m_currGoal,
        // which changes below.
        prefHelper.storeCrystals += currCrystalReward;
        prefHelper.storeGold += currGoldReward;
        prefHelper.currGoal++;
        // Wraparound example: QuestID has 33 members (0 to 32), so after Q32_4Yellow currGoal
        // becomes 33, equals the count, and is reset to 1.
        if (prefHelper.currGoal == System.Enum.GetValues(typeof(QuestID)).Length)
        {
            prefHelper.currGoal = 1; // don't start on Q00_NoQuest
        }
        // Keeps the in-memory goal in step with the saved one, so hasGoal and the reward getters
        // see the new quest at once.
        m_currGoal = (QuestID)prefHelper.currGoal;
        currGoalComplete = false;
    }

    public bool SkipQuest()
    {
        // Spending exactly the balance is allowed. With a cost of 10 and 10 crystals the skip
        // succeeds and leaves 0; with 9 crystals it returns false and nothing changes.
        if (questSkipCost > prefHelper.storeCrystals)
        {
            return false;
        }
        prefHelper.storeCrystals -= questSkipCost;
        // Same advance and wrap as AwardQuestRewards, but no rewards are granted.
        prefHelper.currGoal++;
        if (prefHelper.currGoal == System.Enum.GetValues(typeof(QuestID)).Length)
        {
            prefHelper.currGoal = 1; // don't start on Q00_NoQuest
        }
        m_currGoal = (QuestID)prefHelper.currGoal;
        return true;
    }

    private void PrefsLoaded(object sender, EventArgs e)
    {
        // Copies the saved goal once preferences are available. The enum cast does no range check,
        // so the saved value must be a valid QuestID index.
        m_currGoal = (QuestID)prefHelper.currGoal;
        currGoalComplete = false;
    }

    // private timer information
    private int m_previousScore;
    /// <summary>
    /// Per-round counters, all reset in GameStarted. Handlers compare them with ==, so each
    /// milestone fires once per round as its counter passes it.
    /// </summary>
    private int m_numYellow;
    private int m_consecutiveFullHearts;
    private int m_usedPet;
    private int m_filledHeart;
    private int m_numGreen;
    private int m_filledPet;
    private int m_numWhite;
    private int m_numPurple;
    private int m_customers;
    private int m_flippedBackground;
    private int m_numRed;
    private int m_numBlue;

    private void GameStarted(object sender, EventArgs e)
    {
        // reset the timers
        m_previousScore = 0;
        m_numYellow = 0;
        m_consecutiveFullHearts = 0;
        m_usedPet = 0;
        m_filledHeart = 0;
        m_numGreen = 0;
        m_filledPet = 0;
        m_numWhite = 0;
        m_numPurple = 0;
        m_customers = 0;
        m_flippedBackground = 0;
        m_numRed = 0;
        m_numBlue = 0;
        // setup conditions for new goal
        m_currGoal = (QuestID)prefHelper.currGoal;
        currGoalComplete = false;

        // Goals that depend on the round's setup are checked here: a background tile completes
        // Q14_UseBackground, and any pet other than the Dragon type completes Q18_NewPet.
        Match3 sender_match3 = sender as Match3;
        if (null != sender_match3) {
            if (null != sender_match3.currBackTile) { CompleteQuest(QuestID.Q14_UseBackground); }
            if ((null != sender_match3.currPet) && (M3Pet.PetType.Dragon != sender_match3.currPet.type)) { CompleteQuest(QuestID.Q18_NewPet); }
        }
        // Scans every TileData in the scene and keeps only tile types that can appear this round.
        // A tile must be its own template so each type counts once, be allowed to generate, be
        // unlimited or have a positive limit, and have a weight above zero for the current mode.
        TileData[] gems =  FindObjectsOfType(typeof(TileData)) as TileData[];
        if (gems.Length > 0)
        {
            // Starting at -2 means the first two qualifying click-activated tiles only bring the
            // count to zero. Four such tiles give 2 and complete Q06_2Special; five give 3 and
            // also satisfy Q17_3Special.
            int specialCount = -2;
            foreach (TileData tile in gems) {
                // excludes copies
                if (tile == tile.tileTemplate) {
                    // excludes off-limits
                    if (tile.canGenerate) {
                        // excludes limited
                        if ((false == tile.limited) || (0 < tile.limit)) {
                            // ... has a weight in the tile list
                            if( 0 < tile.GetWeight(sender_match3.storyMode) )
                            {
                                // Click-activated tiles only add to specialCount. The colour
                                // checks apply to the remaining tiles and mark goals that need a
                                // particular bottle colour in play.
                                if (tile.clickTapActivate) { ++specialCount; }
                                else if (TileData.TileType.BottleBrown == tile.type) { CompleteQuest(QuestID.Q11_UseBrown); }
                                else if (TileData.TileType.BottleOrange == tile.type) { CompleteQuest(QuestID.Q23_UseOrange); }
                                else if (TileData.TileType.BottleBlack == tile.type) { CompleteQuest(QuestID.Q30_UseBlack); }
                            }
                        }
                    }
                }
            }
            if( 2 <= specialCount ){ CompleteQuest(QuestID.Q06_2Special); }
            if( 3 <= specialCount ){ CompleteQuest(QuestID.Q17_3Special); }
        }
    }

    private void ScoreUpdated(object sender, EventArgs e)
    {
        M3ScoreKeeper score = sender as M3ScoreKeeper;
        if ( null != score ) {
            // Each threshold fires only when this update crosses it, judged against
            // m_previousScore. Example: a jump from 9,000 to 36,000 passes 10K, 25K and 35K in one
            // call, while a later update from 36,000 to 38,000 passes none.
            if ((10000 <= score.score) && (10000 > m_previousScore))
            {
                AwardAchievement(achievements.Beat10000);
                CompleteQuest(QuestID.Q01_10K); 
            }
            if ((25000 <= score.score) && (25000 > m_previousScore))
            {
                CompleteQuest(QuestID.Q08_25K);

                //Trigger tapjoy event
                if (tapjoy)
                {
                    tapjoy.ActionCompleted("Score25k");
                }
            }
            if ((35000 <= score.score) && (35000 > m_previousScore))
            {
                CompleteQuest(QuestID.Q15_35K);
            }
            if ((40000 <= score.score) && (40000 > m_previousScore))
            {
                CompleteQuest(QuestID.Q22_40K);
            }
            // Same 35K crossing as above, but it counts only if UsedPet has not fired yet this
            // round.
            if ((35000 <= score.score) && (35000 > m_previousScore) && (0 == m_usedPet))
            {
                CompleteQuest(QuestID.Q26_35KNoPet);
            }
            if ((50000 <= score.score) && (50000 > m_previousScore))
            {
                AwardAchievement(achievements.Beat50000);
                CompleteQuest(QuestID.Q29_50K); 
            }
            if ((200000 <= score.score) && (200000 > m_previousScore))
            {
                AwardAchievement(achievements.Beat200000);
            }
            // Must come last so every threshold above compares against the score from before this
            // update.
            m_previousScore = score.score;
        }
    }
    private void FlippedBackground(object sender, EventArgs e)
    {
        // A counter is used so that only the first flip of a round awards the achievement and
        // goal.
        ++m_flippedBackground;
        if (1 == m_flippedBackground) {
            AwardAchievement(achievements.FlipTheBackground);
            CompleteQuest(QuestID.Q21_FlipBackground);
        }
    }
    private void PetFilled(object sender, EventArgs e)
    {
        // Pet fills 1, 3 and 5 each complete a different goal; other counts do nothing.
        ++m_filledPet;
        if (1 == m_filledPet)
        {
            CompleteQuest(QuestID.Q10_FillPet);
        }
        else if (3 == m_filledPet)
        {
            CompleteQuest(QuestID.Q20_FillPet3);
        }
        else if (5 == m_filledPet)
        {
            CompleteQuest(QuestID.Q31_FillPet5);
        }
    }

    private void UsedPet(object sender, EventArgs e)
    {
        // Only the first use in a round triggers. m_usedPet also gates Q26_35KNoPet in
        // ScoreUpdated.
        ++m_usedPet;
        if (1 == m_usedPet)
        {
            //Trigger tapjoy event
            if (tapjoy)
            {
                tapjoy.ActionCompleted("UseDragon");
            }
            CompleteQuest(QuestID.Q04_UsePet);
        }
    }
    private void HeartFilled(object sender, EventArgs e)
    {
        // The first and third heart fills of a round complete their goals.
        ++m_filledHeart;
        if (1 == m_filledHeart)
        {
            CompleteQuest(QuestID.Q05_FillHeart);
        }
        else if (3 == m_filledHeart)
        {
            CompleteQuest(QuestID.Q24_FillHeart3);
        }
    }
    private void ItemDelivered(object sender, EventArgs e)
    {
        // The as-cast skips events without ItemDeliveredArgs. Deliveries with at least one heart
        // count toward the customer total and the colour tallies; zero-heart deliveries only break
        // the full-heart streak.
        ItemDeliveredArgs args = e as ItemDeliveredArgs;
        if (null != args)
        {
            if (0 < args.numHearts)
            {
                ++m_customers;
                if (3 == m_customers)
                {
                    //Trigger tapjoy event
                    if (tapjoy)
                    {
                        tapjoy.ActionCompleted("ServeThree");
                    }
                }
                else if (20 == m_customers)
                {
                    CompleteQuest(QuestID.Q19_20Customers);
                }
                else if (25 == m_customers)
                {
                    CompleteQuest(QuestID.Q28_25Customers);
                }

                // The colour is read from the template of the customer's selected tile, so every
                // tile of that type counts as the same colour.
                if (TileData.TileType.BottleYellow == args.customer.selected.tileTemplate.type)
                {
                    ++m_numYellow;
                    if (3 == m_numYellow)
                    {
                        CompleteQuest(QuestID.Q02_3Yellow);
                    }
                    else if (4 == m_numYellow)
                    {
                        CompleteQuest(QuestID.Q32_4Yellow);
                    }
                }
                else if (TileData.TileType.BottleGreen == args.customer.selected.tileTemplate.type)
                {
                    ++m_numGreen;
                    if (3 == m_numGreen)
                    {
                        AwardAchievement(achievements.Serve4Green);
                        CompleteQuest(QuestID.Q09_3Green);
                    }
                }
                else if (TileData.TileType.BottleWhite == args.customer.selected.tileTemplate.type)
                {
                    ++m_numWhite;
                    if (4 == m_numWhite)
                    {
                        CompleteQuest(QuestID.Q13_4White);
                    }
                }
                else if (TileData.TileType.BottlePurple == args.customer.selected.tileTemplate.type)
                {
                    ++m_numPurple;
                    if (4 == m_numPurple)
                    {
                        CompleteQuest(QuestID.Q16_4Purple);
                    }
                }
                else if (TileData.TileType.BottleRed == args.customer.selected.tileTemplate.type)
                {
                    ++m_numRed;
                    if (4 == m_numRed)
                    {
                        AwardAchievement(achievements.Serve4Red);
                        CompleteQuest(QuestID.Q25_4Red);
                    }
                }
                else if (TileData.TileType.BottleBlue == args.customer.selected.tileTemplate.type)
                {
                    ++m_numBlue;
                    if (4 == m_numBlue)
                    {
                        AwardAchievement(achievements.Serve4Blue);
                    }
                }
            }

            // Only exactly 4 hearts extend the streak and any other count resets it. Example: six
            // 4-heart deliveries in a row complete Q03_6Full, but a 3-heart delivery after five
            // resets the count to 0, and six more are needed.
            if (4 == args.numHearts)
            {
                ++m_consecutiveFullHearts;
                if (6 == m_consecutiveFullHearts)
                {
                    CompleteQuest(QuestID.Q03_6Full);

                    //Trigger tapjoy event
                    if (tapjoy)
                    {
                        tapjoy.ActionCompleted("ServeSixHappy");
                    }

                }
                else if (9 == m_consecutiveFullHearts)
                {
                    CompleteQuest(QuestID.Q07_9Full);
                }
                else if (12 == m_consecutiveFullHearts)
                {
                    AwardAchievement(achievements.Serve12);
                    CompleteQuest(QuestID.Q12_12Full);
                }
                else if (15 == m_consecutiveFullHearts)
                {
                    CompleteQuest(QuestID.Q27_15Full);
                }
            }
            else
            {
                m_consecutiveFullHearts = 0;
            }
        }
    }

    /// <summary>
    /// Unlock an achievement.  Will trigger a notification.
    /// </summary>
    /// <param name="AchievementID">Which achievement</param>
    public static void AwardAchievement(achievements AchievementID)
    {
        // Called on every qualifying event, so the same achievement may be requested more than
        // once per round.
        OpenFeintController.UnlockAchievement((int)AchievementID);
    }
}
