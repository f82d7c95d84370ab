/*
 * Shows a heart bar that fills as AwardHeart events arrive and, once full, can be dragged upward
 * to spend. The numHearts setter caps the value at numberToFill and calls UpdateBar, which
 * positions the bar, toggles the top cap and collider, starts effects and raises Filled. The
 * MouseLikeObject callbacks move the meter: Down stores an offset, Move follows the pointer, and
 * Up measures how far above the bar's start it was dropped. Past the threshold it sends
 * AddPatience for 4 hearts, empties the meter and spawns an active copy of heartFillEffect. A new
 * game resets the meter; a continued game only hides the effect template.
 */
using UnityEngine;
using System;

public class M3HeartMeter : MonoBehaviour, MouseLikeObject
{
	public Match3 match3;
    /// <summary>
    /// Effect to transfer to a customer when you touch the bar
    /// </summary>
    public GameObject heartFillEffect = null;
    public static event EventHandler Filled;
	/// <summary>
	/// The number of hearts we need to collect before playing the "turn into customer patience" effect
	/// </summary>
	public int numberToFill = 4;
	
	public int numHearts
	{
		get
		{
			return m_numHearts;
		}
		set
		{
			// Caps only from above; every assignment redraws through UpdateBar, even if the value
			// is unchanged.
			m_numHearts = Mathf.Min(value, numberToFill);
			UpdateBar();
		}
	}
	private int m_numHearts = 0;
	
	public GameObject top = null;
	public GameObject bar = null;
	public GameObject barEffect = null;
	/// <summary>
	/// World position of the bar when full; UpdateBar lowers the bar from here as hearts run out.
	/// </summary>
	private Vector3 m_barBase;
	
	public M3AudioClip fullSound = null;
	public M3AudioClip heartToCustomers = null;
	public static event EventHandler UsedHeartPower;
	
	private Vector3 m_basePosition;
	private bool m_isDragging = false;
	private Vector3 m_dragOffset;
	
	public bool IsDragging
	{
		get { return m_isDragging; }
	}
	
	protected virtual void OnFilled()
	{
	    if (null != Filled) {
			Filled(this, new EventArgs());
	    }
	}
	
	protected virtual void OnUsedHeartPower()
	{
	    if (null != UsedHeartPower) {
			UsedHeartPower(this, new EventArgs());
	    }
	}
	
	// Use this for initialization
	void Start ()
	{
		// Stays off until the meter is full; UpdateBar turns it on only at capacity.
		collider.enabled = false;
		m_basePosition = transform.position;
		// Must be captured before UpdateBar, which positions the bar relative to it.
		m_barBase = bar.transform.position;
		
		UpdateBar();
		
		AwardHeartArgs.AwardHeart += AwardHeart;
		
		// The template stays inactive; MouseLikeUp activates its copies instead.
		heartFillEffect.SetActiveRecursively(false);
		
		Match3.GameStarted += OnGameStarted;
		Match3.GameContinued += OnGameContinued;
	}
	
	private void OnGameStarted (System.Object sender, EventArgs args) {
		Cleanup();
	}
	
	private void OnGameContinued (System.Object sender, EventArgs args) {
		heartFillEffect.SetActiveRecursively(false);
	}
	
	private void Cleanup()
	{
		heartFillEffect.SetActiveRecursively(false);
		numHearts = 0;
		m_isDragging = false;
		transform.position = m_basePosition;
	}
	
	void OnDestroy()
	{
		Match3.GameStarted -= OnGameStarted;
		Match3.GameContinued -= OnGameContinued;
	
		AwardHeartArgs.AwardHeart -= AwardHeart;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public void MouseLikeDown(Vector2 screenLocation, Camera mouseCamera)
	{
		m_isDragging = true;
		
		Ray r = mouseCamera.ScreenPointToRay(new Vector3(screenLocation.x, screenLocation.y));
		// Offset from the pointer's ray origin to the rest position, so the meter moves with the
		// pointer without jumping onto it.
		m_dragOffset = m_basePosition - r.origin;
	}
	
	public void MouseLikeMove(Vector2 screenLocation, Camera mouseCamera, float moveTime)
	{
		Ray r = mouseCamera.ScreenPointToRay(new Vector3(screenLocation.x, screenLocation.y));
		
		Vector3 newPos = r.origin + m_dragOffset;
		// Keeps the original depth so dragging moves the meter only in x and y.
		newPos.z = m_basePosition.z;
		transform.position = newPos;
	}
	
	public void MouseLikeUp(Vector2 screenLocation, Camera mouseCamera)
	{
		// Half the full bar travel: with localScale.z 0.2 the threshold is 1.0 and full travel
		// 2.0.
		float topBar = 5.0f * bar.transform.localScale.z;
		float drag = transform.position.y - m_barBase.y;
		if (drag > topBar)
		{
			FlurryManager.ReportEvent("Used full heart bar");
			AddPatienceArgs.GivePatience(this, 4);
			// Goes through the setter, so UpdateBar hides the bar and clears its effects.
			numHearts = 0;
			
			if (heartFillEffect != null)
			{
				OnUsedHeartPower();
				match3.PlaySound(heartToCustomers);
				GameObject effect = (GameObject)UnityEngine.Object.Instantiate(heartFillEffect.gameObject);
				effect.SetActiveRecursively(true);	// the template is kept inactive
				effect.transform.position = heartFillEffect.transform.position;
				((M3Suicide)effect.GetComponent("M3Suicide")).enabled = true;
			}
		}
		
		m_isDragging = false;
		// The meter returns to its rest position whether or not the threshold was passed.
		transform.position = m_basePosition;
	}
	
	private void AwardHeart(object sender, EventArgs e)
	{
		AwardHeartArgs args = e as AwardHeartArgs;
		// Awards arriving while the meter is full are dropped.
		if ((null != args) && (numHearts < numberToFill))
		{
			if (0.0f >= args.percent)
			{
				numHearts += args.amount;
			}
			else
			{
				// Truncates toward zero: with numberToFill 4, percent 0.3 gives 1 heart and 0.2
				// gives none.
				numHearts += (int)(args.percent * (float)numberToFill);
			}
			
			if (numHearts > numberToFill)
			{
				numHearts = numberToFill;
			}
		}
	}
	
	private void UpdateBar()
	{
		// Empty state: bar and top hidden, effects cleared, meter body shown, collider off.
		if (0 == m_numHearts)
		{
			top.renderer.enabled = false;
			bar.renderer.enabled = false;
			
			Match3.ClearEffect(barEffect);
			Match3.ClearEffect(gameObject);
			renderer.enabled = true;
			collider.enabled = false;
			return;
		}
		else if ((numberToFill <= m_numHearts) && (true == top.renderer.enabled))
		{
			return;
		}
		
		top.renderer.enabled = (numberToFill <= m_numHearts);
		collider.enabled = (numberToFill <= m_numHearts);
		if (numberToFill <= m_numHearts)
		{
			Match3.StartEffect(gameObject);
			Match3.StartEffect(barEffect);
			match3.PlaySound(fullSound);
		}

		// With numberToFill 4, one heart gives percent 0.25 and diff 0.75; at localScale.z 1 the
		// bar sits 7.5 units below m_barBase.
		float fullFill = 10.0f * bar.transform.localScale.z;
		float percent = ((float)m_numHearts)/((float)numberToFill);
		float diff = 1.0f - percent;
		Vector3 p = m_barBase;
		p.y -= diff * fullFill;
		bar.transform.position = p;
		bar.renderer.enabled = true;
		
		if (numberToFill <= m_numHearts)
		{
			// Reached only on the step into the full state, so Filled fires once per fill.
			OnFilled();
		}
	}
}
