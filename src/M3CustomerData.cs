using UnityEngine;
using System;

/// <summary>
/// Contains the data for a customer type
/// </summary>
public class M3CustomerData : MonoBehaviour {
	/// <summary>
	/// Thumbnail shown to the player for when the customer wants the item
	/// </summary>
	public Material sad = null;
	
	/// <summary>
	/// Sprite-sheet settings that MakeSad copies into M3AnimTexture. The frequency is the base
	/// number of seconds between plays, varied by ±20%: 4.0 gives a wait of 3.2 to 4.8 seconds.
	/// </summary>
	public int sadRows = 1;
	public int sadCols = 1;
	public int sadFrames = -1;
	public float sadRate = 15.0f;
	public bool sadPingPong = true;
	public float sadFrequency = 4.0f;
	
	/// <summary>
	/// Effect to attach to the customer's portrait in the ClearingOrder state.
	/// </summary>
	public GameObject sadEffect = null;
	
	/// <summary>
	/// Thumbnail shown to the player for when the customer has the item
	/// </summary>
	public Material happy = null;
	
	/// <summary>
	/// Sprite-sheet settings that MakeHappy copies into M3AnimTexture, with the same ±20% spread on
	/// the frequency.
	/// </summary>
	public int happyRows = 1;
	public int happyCols = 1;
	public int happyFrames = -1;
	public float happyRate = 15.0f;
	public bool happyPingPong = true;
	public float happyFrequency = 4.0f;
	
	/// <summary>
	/// Effect to attach to the customer's portrait in the Served state.
	/// </summary>
	public GameObject happyEffect = null;
	
	/// <summary>
	/// Customers enable this effect when they are freshly delivered an item.
	/// </summary>
	public GameObject deliveredEffect = null;
	
	/// <summary>
	/// Enemy customers enable this effect when they freeze the player.
	/// </summary>
	public GameObject freezeEffect = null;
	
	public M3AudioClip arriveSound = null;
	public M3AudioClip sadLeaveSound = null;
	public M3AudioClip happyLeaveSound = null;
	public M3AudioClip patienceSound = null;
	public M3AudioClip itemReadySound = null;
	public M3AudioClip itemDeliveredSound = null;
	
	/// <summary>
	/// Heart effect to trigger when the customer has been served
	/// </summary>
	public GameObject oneHeartEffect = null;
	
	/// <summary>
	/// Heart effect to trigger when the customer has been served
	/// </summary>
	public GameObject twoHeartEffect = null;
	
	/// <summary>
	/// Heart effect to trigger when the customer has been served
	/// </summary>
	public GameObject threeeHeartEffect = null;
	
	/// <summary>
	/// Heart effect to trigger when the customer has been served
	/// </summary>
	public GameObject fourHeartEffect = null;
	
	/// <summary>
	/// Multiply by rank difference to modify time before getting mad
	/// </summary>
	public float patienceModifier = 1.0f;
	
	/// <summary>
	/// Multiply by rank difference to modify number of tiles before getting mad
	/// </summary>
	public float tilesModifier = 1.0f;
	
	/// <summary>
	/// Is this an alt customer?
	/// </summary>
	public bool isAltCustomer = false;
	
	/// <summary>
	/// The alt customer type - no type for normal customers
	/// </summary>
	public TileData.TileType altCustomerType;
	
	/// <summary>
	/// Chooses which frequency Update uses to re-arm the timer after each play.
	/// </summary>
	private bool m_isHappy = false;
	
	/// <summary>
	/// Seconds left until the next play. It only counts down while the sheet has more than one
	/// frame.
	/// </summary>
	private float m_nextAnimation = 0.0f;
	
	/// <summary>
	/// Hides the portrait and stops both mood effects. The effects are optional, so each one is
	/// null-checked.
	/// </summary>
	public void Hide()
	{
		renderer.enabled = false;
		
		if (null != sadEffect)
		{
			Match3.ClearEffect(sadEffect);
		}
		
		if (null != happyEffect)
		{
			Match3.ClearEffect(happyEffect);
		}
	}
	
	public void MakeHappy()
	{
		m_isHappy = true;
	
		renderer.material = happy;
		// An M3AnimTexture must be on the same object. Without it, anim is null and the next
		// assignment throws.
		M3AnimTexture anim = gameObject.GetComponent("M3AnimTexture") as M3AnimTexture;
		anim.rows = happyRows;
		anim.cols = happyCols;
		anim.numFrames = happyFrames;
		anim.framesPerSecond = happyRate;
		anim.pingpong = happyPingPong;
		// Restarts at the first frame so the new sheet does not begin on a frame index left over
		// from the old one.
		anim.SetFrame(0);
		// A random wait means portraits that share a frequency do not all play on the same frame.
		m_nextAnimation = UnityEngine.Random.Range(0.8f * happyFrequency, 1.2f * happyFrequency);
		renderer.enabled = true;
		
		if (null != sadEffect)
		{
			Match3.ClearEffect(sadEffect);
		}
		if (null != happyEffect)
		{
			Match3.StartEffect(happyEffect);
		}
	}
	
	public void MakeSad()
	{
		m_isHappy = false;
		
		renderer.material = sad;
		M3AnimTexture anim = gameObject.GetComponent("M3AnimTexture") as M3AnimTexture;
		anim.rows = sadRows;
		anim.cols = sadCols;
		anim.numFrames = sadFrames;
		anim.framesPerSecond = sadRate;
		anim.pingpong = sadPingPong;
		anim.SetFrame(0);
		m_nextAnimation = UnityEngine.Random.Range(0.8f * sadFrequency, 1.2f * sadFrequency);
		renderer.enabled = true;
		
		if (null != sadEffect)
		{
			Match3.StartEffect(sadEffect);
		}
		if (null != happyEffect)
		{
			Match3.ClearEffect(happyEffect);
		}
	}
	
	void Update()
	{
		M3AnimTexture anim = gameObject.GetComponent("M3AnimTexture") as M3AnimTexture;
		
		// Single-frame portraits never count down and never call Play.
		if (1 < anim.actualFrames)
		{
			m_nextAnimation -= Time.deltaTime;
			
			// After each play, the timer is re-armed from the current mood's frequency.
			if (0.0f >= m_nextAnimation)
			{
				anim.Play();
				
				if (m_isHappy)
				{
					m_nextAnimation = UnityEngine.Random.Range(0.8f * happyFrequency, 1.2f * happyFrequency);
				}
				else
				{
					m_nextAnimation = UnityEngine.Random.Range(0.8f * sadFrequency, 1.2f * sadFrequency);
				}
			}
		}
	}
}
