/*
 * Adds up the round score from static match, combo, delivery, wave-end and bonus events, then
 * shows it on the UILabel on this object and raises ScoreUpdated. Match, combo and delivery points
 * are multiplied by shop.pointScale, which M3Shop gives as 3, 2 or 1 depending on its active
 * multiplier; wave-end bonuses and AwardBonus points are added unscaled. Every change goes through
 * UpdateScore, which is where listeners such as the quest tracker learn the new total.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// <para>Traps the score related events and calculates the score.</para>
/// </summary>
public class M3ScoreKeeper : MonoBehaviour
{
    /// <summary>
    /// Must be assigned, since every scaled award reads shop.pointScale.
    /// </summary>
    public M3Shop shop;

    // editor controls the score multipliers
    public int match3Score = 10;
    public int match4Score = 20;
    public int match5Score = 50;
    public int match6Score = 100;
    public int match7Score = 150;
    public int combo2Score = 100;
    public int combo3Score = 250;
    public int combo4Score = 500;
    /// <summary>
    /// GetChainScale picks a chain scale from the event's chain value: 0 uses chain1Scale, 1 uses
    /// chain2Scale, 2 uses chain3Scale, and anything else, negatives included, uses chain4Scale.
    /// </summary>
    public int chain1Scale = 1; // 4 bottle combos
    public int chain2Scale = 2; // 5 bottle combos
    public int chain3Scale = 4; // 6 bottle combos
    public int chain4Scale = 4; // 7+ bottle combos
    public int item1Heart = 50;
    public int item2Heart = 100;
    public int item3Heart = 150;
    public int item4Heart = 250;
    public int allItem1Heart = 1000;
    public int allItem2Heart = 2000;
    public int allItem3Heart = 3000;
    public int allItem4Heart = 5000;

    /// <summary>
    /// Nothing in this class resets it. It grows through the handlers below and shrinks only if an
    /// AwardBonus carries negative points.
    /// </summary>
    public int score { get; set; }

    #region Event Handling
    public static event EventHandler ScoreUpdated;
    protected virtual void OnNewScore()
    {
        if (null != ScoreUpdated)
        {
            // Carries plain EventArgs, so listeners read the total from the sender cast to
            // M3ScoreKeeper.
            ScoreUpdated(this, new EventArgs());
        }
    }
    #endregion

    /// <summary>
    /// Called when the Match3 object is created
    /// </summary>
    private void Start()
    {
        // fisrt hook into the events
        Match3.ComboMade += new EventHandler(this.ComboMade);
        Match3.MatchMade += new EventHandler(this.MatchMade);
        M3Customer.ItemDelivered += new EventHandler(this.ItemDelivered);
        M3Customer.WaveEnded += new EventHandler(this.WaveEnded);
        AwardBonusArgs.AwardBonus += new EventHandler(this.AwardBonus);

        // Shows the starting score and raises ScoreUpdated once before any event arrives.
        UpdateScore();
    }

    private void OnDestroy()
    {
        Match3.ComboMade -= new EventHandler(this.ComboMade);
        Match3.MatchMade -= new EventHandler(this.MatchMade);
        M3Customer.ItemDelivered -= new EventHandler(this.ItemDelivered);
        M3Customer.WaveEnded -= new EventHandler(this.WaveEnded);
        AwardBonusArgs.AwardBonus -= new EventHandler(this.AwardBonus);
    }

    public void ReportScoreEarned()
    {
        Dictionary<string,string> parameters = new Dictionary<string,string>();
        int score = this.score;
        // Integer division truncates to a 10,000 bucket: 23,456 becomes 20,000 and is reported as
        // "20000-30000".
        score /= 10000;
        score *= 10000;
        parameters.Add("Score Earned", score.ToString() + "-" + (score+10000).ToString() );
        FlurryManager.ReportEvent("EOG Score Earned", parameters);
    }

    /// <summary>
    /// New score called when combo is made.
    /// </summary>
    private void ComboMade(object sender, EventArgs e)
    {
        ComboMadeArgs args = e as ComboMadeArgs;
        if (null != args)
        {
            // Example: a size-3 combo at chain 1 with double points adds 250 × 2 × 2 = 1,000.
            // Sizes below 2 add nothing but still refresh the label.
            int chainScale = GetChainScale(args.chain);
            if (2 == args.size)
            {
                score += combo2Score * chainScale * shop.pointScale;
            }
            else if (3 == args.size)
            {
                score += combo3Score * chainScale * shop.pointScale;
            }
            else if (4 <= args.size)
            {
                score += combo4Score * chainScale * shop.pointScale;
            }
            UpdateScore();
        }
    }

    /// <summary>
    /// New score called when a match is made.
    /// </summary>
    private void MatchMade(object sender, EventArgs e)
    {
        MatchMadeArgs args = e as MatchMadeArgs;
        if (null != args)
        {
            if (3 <= args.size)
            { // presumably should always hold true
                // Example: a match of 5 at chain 0 adds 50 × 1 × pointScale, and all sizes of 7 or
                // more use match7Score. Sizes below 3 skip both the scoring and the label refresh.
                int chainScale = GetChainScale(args.chain);
                if (3 == args.size)
                {
                    score += match3Score * chainScale * shop.pointScale;
                }
                else if (4 == args.size)
                {
                    score += match4Score * chainScale * shop.pointScale;
                }
                else if (5 == args.size)
                {
                    score += match5Score * chainScale * shop.pointScale;
                }
                else if (6 == args.size)
                {
                    score += match6Score * chainScale * shop.pointScale;
                }
                else if (7 <= args.size)
                {
                    score += match7Score * chainScale * shop.pointScale;
                }
                UpdateScore();
            }
        }
    }

    /// <summary>
    /// New score calculated when an item is delivered.
    /// </summary>
    private void ItemDelivered(object sender, EventArgs e)
    {
        ItemDeliveredArgs args = e as ItemDeliveredArgs;
        if (null != args)
        {
            // Zero hearts adds nothing, but UpdateScore still runs and raises ScoreUpdated.
            if (1 == args.numHearts)
            {
                score += item1Heart * shop.pointScale;
            }
            else if (2 == args.numHearts)
            {
                score += item2Heart * shop.pointScale;
            }
            else if (3 == args.numHearts)
            {
                score += item3Heart * shop.pointScale;
            }
            else if (4 <= args.numHearts)
            {
                score += item4Heart * shop.pointScale;
            }
            UpdateScore();
        }
    }

    /// <summary>
    /// Gives a bonus for the last hit in a customer wave.
    /// </summary>
    private void WaveEnded(object sender, EventArgs e)
    {
        WaveEndedArgs args = e as WaveEndedArgs;
        if (null != args)
        {
            // Every minHearts of 4 or more falls to allItem4Heart, and these bonuses ignore
            // shop.pointScale.
            if (1 <= args.minHearts)
            { // presumably always true, but don't go into a bonus right now
                if (1 == args.minHearts)
                {
                    score += allItem1Heart;
                }
                else if (2 == args.minHearts)
                {
                    score += allItem2Heart;
                }
                else if (3 == args.minHearts)
                {
                    score += allItem3Heart;
                }
                else
                {
                    score += allItem4Heart;
                }
                UpdateScore();
            }
        }
    }

    /// <summary>
    /// Gives a special bonus.
    /// </summary>
    private void AwardBonus(object sender, EventArgs e)
    {
        AwardBonusArgs args = e as AwardBonusArgs;
        if (null != args)
        {
            // Zero-point bonuses are dropped without a refresh. Other points are added as given,
            // with no multiplier.
            if (0 != args.points)
            {
                score += args.points;
                UpdateScore();
            }
        }
    }

    /// <summary>
    /// Updates the text on the score label.
    /// </summary>
    public void UpdateScore()
    {
        UILabel scoreText = GetComponent<UILabel>();
        if (null != scoreText)
        {
            // "N0" formats with the current culture's group separator and no decimals, so 12345
            // becomes 12,345 in an English culture.
            scoreText.text = score.ToString("N0", CultureInfo.CurrentCulture);
        }
        // Raised even when no UILabel is found, so listeners stay in step whether or not the score
        // is displayed.
        OnNewScore();
    }
    private int GetChainScale(int chain)
    {
        if (0 == chain) { return chain1Scale; }
        else if (1 == chain) { return chain2Scale; }
        else if (2 == chain) { return chain3Scale; }
        else { return chain4Scale; }
    }
}
