/*
 * On Start, begins a download for each entry, numbered from 1, so the first entry fetches item1.
 * Show and OnOk play the MoreGames_in and MoreGames_out animations.
 */
using UnityEngine;

public class MoreGamesInfo : MonoBehaviour
{
	public MoreGamesInfoEntry[] gamesInfo;
	public string baseURL = "http://www.games.example/redeem/";

	// Use this for initialization
	void Start()
	{
		for (int loop = 0; loop < gamesInfo.Length; loop++)
			gamesInfo[loop].BeginDownload(baseURL, loop+1);
	}

	public void Show()
	{
		GetComponent<Animation>().Play("MoreGames_in");
	}
	
	void OnOk()
	{
		GetComponent<Animation>().Play("MoreGames_out");
	}
}
