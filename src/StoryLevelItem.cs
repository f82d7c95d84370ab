/*
 * A single level button on the story map. One static selected level and one static event are
 * shared by every instance, and other pages listen to that event. Selecting an unlocked item
 * records its level, raises the event so the listeners can clear highlights, and then highlights
 * this item.
 */
using UnityEngine;
using System;

public class StoryLevelItem : MonoBehaviour {
    
	public GameObject goBackground;
	public GameObject goAlert;
	public GameObject goComplete;
	public GameObject goLabel;
	public GameObject goLock;
	public GameObject goSelectHighlight;
	public GameObject[] goStars;
	public int nStars;
	public int nRealLevel;
	public bool bUnlocked;
	public bool bComplete;
	
	/// <summary>
	/// Shared by all items; it is changed only by OnItemSelected and SetNextLevel.
	/// </summary>
	private static int s_selectedLevel = 0;
	public static event EventHandler ItemSelected;
	public static int selectedLevel{get{ return s_selectedLevel; }}
	protected virtual void OnItemSelected()
	{
	    // The level is stored only when the event has a subscriber. With no listener, the
	    // selection is not recorded.
	    if (ItemSelected != null)
		{
			s_selectedLevel = nRealLevel;
			ItemSelected(this, new EventArgs());
		}
	}
	
	/// <summary>
	/// Indexes at or above MapScreen.GetMaxLevels() are ignored, so the previous selection is kept.
	/// </summary>
	public static void SetNextLevel(int nIndex)
	{
		if (nIndex < MapScreen.GetMaxLevels())
			s_selectedLevel = nIndex;
	}
	
	public void SetActive(bool bActive)
	{
		gameObject.SetActiveRecursively(bActive);
	}
	
	public void Activate()
	{
		// real level starts at 0, but we display it starting at 1
		int nLevelDisplay = nRealLevel + 1;
		// Switches the whole hierarchy off first, then turns back on only the root and the parts
		// this level needs.
		gameObject.SetActiveRecursively(false);
		gameObject.active = true;
		goBackground.active = true;
		goComplete.active = bComplete;
		goLock.active = !bUnlocked;
		goSelectHighlight.active = false;
		goLabel.active = bUnlocked;
		goLabel.GetComponent<UILabel>().text = nLevelDisplay.ToString();
		goAlert.active = false;
		SetNumStars(nStars);
	}
	
	public void SetNumStars(int nStars)
	{
        foreach (GameObject star in goStars)
        {
					// The count is post-decremented for each star. With 2 stars and three star
					// objects, the result is on, on, off.
					star.active = (nStars-- > 0);
        }
	}
	
	public void OnSelected()
	{
		// Locked items neither record a selection nor raise the event.
		if (goLock.active == true)
			return;
			
		OnItemSelected();
		// Set after the event fires, because listeners such as StoryPage turn every highlight off.
		goSelectHighlight.active = true;
	}
}
