using UnityEngine;

/// <summary>
/// <para>A quest scroll: shows the current quest of its M3QuestTracker, its description
/// and the gold and crystals it rewards.</para>
/// </summary>
public class QuestManager : MonoBehaviour
{
    public M3QuestTracker questTracker;

    public UILabel descriptionLabel;
    public UILabel goldRewardLabel;
    public UILabel crystalRewardLabel;

    /// <summary>
    /// Shows or hides the scroll.
    /// </summary>
    public void Show(bool bShow)
    {
        gameObject.SetActiveRecursively(bShow);
    }

    /// <summary>
    /// Shows the tracker's current quest.
    /// </summary>
    public void Refresh()
    {
        if (descriptionLabel)
        {
            descriptionLabel.text = questTracker.currGoalDescription;
        }
        if (goldRewardLabel)
        {
            goldRewardLabel.text = questTracker.currGoldReward.ToString();
        }
        if (crystalRewardLabel)
        {
            crystalRewardLabel.text = questTracker.currCrystalReward.ToString();
        }
    }
}
