/*
 * Keeps a fixed-size local high-score list in descending order, stored in PlayerPrefs through
 * PlayerPrefsX; its length comes from the number of name labels. Awake fills default scores,
 * OnEnable loads saved entries over them and refreshes the labels, and AddScore inserts a
 * qualifying score, saves and redraws. lastScoreIndex marks the newest entry so that its row and
 * the lastScore label show it, with -1 meaning none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class HighScoreTable : MonoBehaviour
{
	private const int maxNameLength = 16;

	public UILabel lastScore;

	public UILabel[] names;
	public UILabel[] scores;
	public Color32 nameColor;
	public Color32 scoreColor;
	public Color32 lastNameColor;
	public Color32 lastScoreColor;

	private String[] highscoreNames;
	private int[] highscoreScores;
	private int lastScoreIndex = -1;


	void Awake()
	{
		int maxEntries = names.Length;
		if (maxEntries > 0)
		{
			highscoreNames = new String[maxEntries];
			highscoreScores = new int[maxEntries];
			
			for (int i = 0; i < maxEntries; i++)
			{			
				highscoreNames[i] = string.Empty;
				// Defaults fall by 100 per row: with 10 entries, row 0 gets 1100 and row 9 gets
				// 200.
				highscoreScores[i] = (100*(maxEntries-i+1));
			}
		}
	}

	void OnEnable()
	{
		Load ();
		SetupDisplay ();
	}

	public void SetupDisplay()
	{
		int count = highscoreNames.Length;
		for (int i=0; i<count; i++)
		{
			// Names longer than 16 characters are cut for display only; the stored name is kept
			// whole.
			if (highscoreNames[i].Length > maxNameLength)					
				names[i].text = highscoreNames[i].Remove(maxNameLength);
			else
				names[i].text = highscoreNames[i];
			scores[i].text = highscoreScores[i].ToString("N0", CultureInfo.InvariantCulture);

			names[i].color = (i == lastScoreIndex) ? lastNameColor : nameColor;
			scores[i].color = (i == lastScoreIndex) ? lastScoreColor : scoreColor;

			if (lastScore != null)
			{
				if (lastScoreIndex >= 0)
					lastScore.text = highscoreScores[lastScoreIndex].ToString("N0", CultureInfo.InvariantCulture);
				else
					lastScore.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Copies rows from nLast up to nStop+1 from the row above, walking upward so that no value is
	/// overwritten before it is copied; the caller fills row nStop.
	/// </summary>
	private void ShiftScoresDown(int nStop, int nLast)
	{
		// for i = Stop, i < Last, i++ shift Last down one
		for (int i = nLast; i > nStop; i--)
		{
			highscoreScores[i] = highscoreScores[i-1];
			highscoreNames[i] = highscoreNames[i-1];
		}
	}

	private void DebugScores()
	{
		AddScore ("Bart", 1024);
		AddScore ("Marge", 2048);
		AddScore ("Harry", 4096);
		AddScore ("Sue", 8192);
		AddScore ("Billy", 16384);
		AddScore ("Last", 10);
		AddScore ("First", 123456700);
		AddScore ("Not", 0);
		AddScore ("LongNameTruncation", 2049);
		AddScore ("Not2", 1);
		AddScore ("Middle", 5000);
	}

	public void Load()
	{
		int count = names.Length;

		string[] savedNames = PlayerPrefsX.GetStringArray("LocalScoreNames");
		int[] savedScores = PlayerPrefsX.GetIntArray("LocalScoreScores");	
		lastScoreIndex = PlayerPrefsX.GetInt("LocalScoresLastIndex");
		
		// With nothing saved the defaults stay. Otherwise at most one entry per label is copied,
		// and rows past a shorter save keep their defaults.
		if (savedNames.Length == 0)
			return;
		else if (count > savedNames.Length)
			count = savedNames.Length;

		for (int i=0; i<count; i++)
		{
			highscoreNames[i] = savedNames[i];
			highscoreScores[i] = savedScores[i];
		}
	}

	public void Save()
	{
		PlayerPrefsX.SetStringArray("LocalScoreNames", highscoreNames);
		PlayerPrefsX.SetIntArray("LocalScoreScores", highscoreScores);
		PlayerPrefsX.SetInt("LocalScoresLastIndex", lastScoreIndex);
	}
	
	public int TestScore(int score)
	{
		int count = highscoreNames.Length;		

		if (count == 0)
			return -1;
		
		for (int i = 0; i < count; i++)
		{
			//compare it to the high score and add it at that position
			if (score >= highscoreScores[i])
			{
				return i;
			}
		}		
		lastScoreIndex = -1;
		PlayerPrefsX.SetInt("LocalScoresLastIndex", lastScoreIndex);
		return -1;
	}

	public bool AddScore(String newName, int newScore)
	{
		lastScoreIndex = -1;

		int maxEntries = highscoreNames.Length;
		int testIdx = TestScore(newScore);
		
		if (maxEntries == 0 || testIdx < 0)
		{
			PlayerPrefsX.SetInt("LocalScoresLastIndex", lastScoreIndex);
			return false;
		}
		
		{
			// The shift drops the last entry. With [500, 400, 300], a score of 350 gets index 2,
			// and the list becomes [500, 400, 350].
			ShiftScoresDown(testIdx, maxEntries-1);
			highscoreScores[testIdx] = newScore;
			highscoreNames[testIdx] = newName;
		}
		lastScoreIndex = testIdx;
		
		//Save out the high score
		Save();		
		
		//Refresh display
		SetupDisplay();

		return true;
	}
}
