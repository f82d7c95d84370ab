/*
 * Shows banner ads through the TapjoyHelpers component at a position set by displayTop. If that
 * object or component is missing, or ads are disabled, the whole banner object is deactivated at
 * start.
 */
using UnityEngine;

public class TapjoyBannerHelper : MonoBehaviour {
	

	public bool displayTop;
	
	private int x;
	private int y;
	private TapjoyHelpers tapjoyScript;
	
	// Use this for initialization
	void Start () 
	{
		GameObject findGo = GameObject.Find("TapjoyHelpers");
		if(findGo)
		{
			tapjoyScript = findGo.GetComponent<TapjoyHelpers>();
			if(tapjoyScript == null || !tapjoyScript.IsTapjoyEnabled())
			{
				tapjoyScript = null;
			}
		}
		
		if(tapjoyScript == null)
		{
			this.gameObject.SetActiveRecursively(false);
		}
		else
		{
			EnableTapjoyAds();
		}
	}
	
	public void EnableTapjoyAds()
	{
		if(tapjoyScript)
		{
			if(displayTop)
			{
				x = 0;
				y = 0;
			}
			else
			{
				// remember, this is by the center
				x = Screen.currentResolution.width/2 + (int)transform.position.x + 24;
				y = Screen.currentResolution.height/2 - (int)transform.position.y - 24 - 57;
			}
			
			tapjoyScript.ShowBannerAds(x, y);
		}
	}

	public void DisableTapjoyAds()
	{
		print ("Tapjoy disable ads");
		if(tapjoyScript)
		{
			tapjoyScript.HideAllAds();
		}
	}
}
