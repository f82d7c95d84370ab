using UnityEngine;

public class TestAnimation : MonoBehaviour 
{
	
	private int timeCheck;
	private int minTickCount = 120;
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Counts frames, plays once after passing 120, then parks at -1 so it never counts or
		// plays again.
		if (timeCheck > minTickCount)
		{
			timeCheck = -1;
			animation.Play();
		}
		else if (timeCheck >= 0)
		{
			timeCheck++;
		}
	}
}
