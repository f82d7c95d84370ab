/*
 * Shrinks a sprite's x scale in proportion to the remaining time. Below timeColor2 the bar blinks
 * in color2, and in the last second it fades out. Awake records the full width, and OnEnable
 * resets the width, colour and time. The countdown runs only while activeTimer is true, and
 * SetupValues leaves it false. When the time runs out, the bar is hidden, the timer stops and the
 * static TimerExpired event fires once.
 */
using UnityEngine;
using System;

public class TimerBar : MonoBehaviour {
	
	public GameObject scaleSprite;
	public bool activeTimer;
	
	public float timeLimit = 1.0f;
	public float timeColor2 = 0.25f;
	public Color startColor = Color.white;
	public Color color2 = Color.white;
	
	float timeLeft;
	float blinkTime;
	float alpha;
	float maxSpriteWidth;
	float blinkTimeMax = 0.5f;
	
	UISlicedSprite slicedSprite;
	
	public static event EventHandler TimerExpired;
	public float TimeLeft {get {return timeLeft;}}
	
	protected virtual void OnTimerExpired()
	{
	    if (TimerExpired != null)
	        TimerExpired(this, new EventArgs());
	}
	
	// Use this for initialization
	void Awake () {
		
		maxSpriteWidth = scaleSprite.transform.localScale.x;
		slicedSprite = scaleSprite.GetComponent<UISlicedSprite>();
	}
	
	void OnEnable()
	{
		Vector3 thisScale = scaleSprite.transform.localScale;
		
		thisScale.x = maxSpriteWidth;
		timeLeft = timeLimit;
		
		scaleSprite.transform.localScale = thisScale;
		scaleSprite.active = true;
		
		slicedSprite.color = startColor;
	}

	
	public void SetupValues(float maxTime, float redTime, float currentTime = 0)
	{
		timeLimit = maxTime;
		timeColor2 = redTime;
		
		activeTimer = false;
		OnEnable();
		
		// in case we need to restore timing, we can just plop the actual value here
		if (currentTime > 0 && currentTime <= maxTime)
		{
			timeLeft = currentTime;
		}
	}
	
	public void SetCurrentTime(float currentTime)
	{
		timeLeft = currentTime;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (!activeTimer)
			return;
		
		
		
		timeLeft -= Time.deltaTime;
		
		if (timeLeft <= 0)
		{
			scaleSprite.active = false;
			activeTimer = false;
			OnTimerExpired();
			
		}
		else
		{
			if (slicedSprite != null)
			{
				Color c = startColor;
				
				// The blink flips alpha between 0 and 1 every 0.5 seconds, or every 0.25 seconds
				// once timeLeft falls below half of timeColor2.
				if (timeLeft < timeColor2)
				{
					c = color2;	
					
					blinkTime -= Time.deltaTime;
					
					if (blinkTime < 0)
					{
						blinkTime = blinkTimeMax;
						
						if (timeLeft < timeColor2 / 2)
						{
							blinkTime *= 0.5f;
						}
						
						if (alpha > 0)
						{
							alpha = 0;
						}
						else
						{
							alpha = 1;
						}
					} 
					
					c.a = alpha;
				}
				
				// Overrides the blink alpha, so at 0.4 seconds left the bar is drawn at alpha 0.4.
				if (timeLeft < 1)
				{
					c.a = 	timeLeft;
				}
				
				slicedSprite.color = c;
				
				
			}
			
			float ratioLeft = timeLeft/timeLimit;
			
			Vector3 newScale = scaleSprite.transform.localScale;
			// Example: timeLimit 10, timeLeft 2.5 and a full width of 200 give an x scale of 50.
			newScale.x = ratioLeft * maxSpriteWidth;
			scaleSprite.transform.localScale = newScale;
		}
		
		
	}
}
