using UnityEngine;

/// <summary>
/// <para>The award on the story game over page: shown only when the level just completed
/// for the first time gives one (a story piece or a pet), named and pictured, and given to the player.</para>
/// </summary>
public class StoryModeAward : MonoBehaviour
{
    public StoreManager storeManager;   // grants tiles and names the award
    public PrefHelper prefHelper;       // where the pet is owned and the award saved
    public UILabel awardLabel;
    public UISprite awardSprite;

    public void CheckVisibleOnLevelCompleted()
    {
        bool bEarned = MapScreen.EarnedAwardOnLastLevel();
        gameObject.SetActiveRecursively(bEarned);
        if (!bEarned)
        {
            return;
        }

        MapScreen.Award award = MapScreen.GetLevelRequirements(MapScreen.lastLevelIndex).award;
        string awardName = string.Empty;

        if (award.pet > M3Pet.PetType.Invalid)
        {
            prefHelper.storePurchasedPets[(int)award.pet] = true;
            awardName = storeManager.GetPetName(award.pet);
        }

        // the tiles above FireCrystal are the story pieces
        if (award.tile > TileData.TileType.FireCrystal)
        {
            int count = Mathf.Max(award.count, 1);
            storeManager.GrantItemAwardToPlayer(award.tile, count);
            string tileName = storeManager.GetItemName(award.tile);
            if (count > 1)
            {
                tileName += " x" + count;
            }
            awardName = (awardName.Length > 0) ? awardName + "\n" + tileName : tileName;
        }

        if (awardLabel)
        {
            awardLabel.text = awardName;
        }
        if (null != awardSprite && null != award.sprite)
        {
            awardSprite.atlas = award.sprite.atlas;
            awardSprite.spriteName = award.sprite.spriteName;
        }

        prefHelper.WritePrefs();
    }
}
