using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for board pets. Fill points from matches on the linked board raise the level. Dropping the
/// pet on a grid cell spends that level through ProcessDrop.
/// </summary>
public abstract class M3Pet : MonoBehaviour, MouseLikeObject 
{
	public enum PetType
	{
		Invalid     = -1,  // no pet
		Dragon      = 0,
		BlackCat    = 1,
		Mouse       = 2,
		Frog        = 3,
		Raven       = 4,
		VampireBat  = 5,
		Iguana      = 6,
		BlueDragon  = 7,
		SnowOwl     = 8,
		Fairy       = 9,
		Pony        = 10,
		Elf         = 11,
		WhiteCat    = 12,
		GreenDragon = 13,
		Wolf        = 14,
		Unicorn     = 15,
		Lion        = 16,
		GoldDragon  = 17,
		Phoenix     = 18,
		Eagle       = 19,
		Chicken     = 20,
		Pig         = 21,
		Monkey      = 22,
		Tiger       = 23,
		Gargoyle    = 24,
		MoatMonster = 25,
	}
	
	// Editor settings
	public PetType type;
    public Match3 match3;
	public GameObject levelDisplay;
	public GameObject destroyEffect;
	public float effectDelay = 0.015f;
	public float animFrequency = 6f;
	private float m_effectDelay;
	private float m_nextAnimation;
	
	public Material level1;
	public Material level2;
	public Material level3;
	public Material level4;
	public Material level5;
	public Material level6;
	public Material level7;
	public Material level8;
	public Material level9;
	public Material level10;
	
	// list out the gameobjects contained in the thermometer
	public GameObject fill;
	public GameObject top;
	public GameObject bottom;
	public GameObject full;

	public int levelScore = 3;
	public int match3Score = 1;
	public int match4Score = 1;
	public int match5Score = 1;
	public int match6Score = 1;
	public int match7Score = 1;
	
	
	public M3AudioClip levelSound;
	public M3AudioClip fullSound;
	
	public M3AudioClip useLevel1Sound;
	public M3AudioClip useLevel2Sound;
	public M3AudioClip useLevel3Sound;
	public M3AudioClip useLevel4Sound;
	public M3AudioClip useLevel5Sound;
	public M3AudioClip useLevel6Sound;
	public M3AudioClip useLevel7Sound;
	public M3AudioClip useLevel8Sound;
	public M3AudioClip useLevel9Sound;
	public M3AudioClip useLevel10Sound;
	
	// Internal
	private int m_maxLevel = 10;
	private int m_fill;
	private int m_level;
	private bool m_hasListeners = false;	// used to guard against null references


	private Vector3 m_basePosition;
	private bool m_isDragging;
	private Vector3 m_dragOffset;
	
	private Vector3 m_fillBase; // base position of the fill, used for height calc
	
	// events
	public static event EventHandler GainedLevel;
	public static event EventHandler Filled;
	public static event EventHandler UsedPet;
	
	// Accessor
	public bool selected { get; set; }
	public bool IsDragging { get { return m_isDragging; } }
	/// <summary>
	/// The setter stores the value without refreshing the thermometer or level display.
	/// </summary>
	public int Level
	{
		get { return m_level; }
		set { m_level = value; }
	}

	public int Fill
	{
		get { return m_fill; }
		set
		{
            // If no change then dont bother updating
            // Also, if we are at max level, then dont update because its a waste of time
            if (m_fill == value || m_maxLevel == m_level)
                return;

            // Fill beyond levelScore carries into whole levels. With levelScore 3, fill 2 plus 4
            // gives 6, so the level goes up by two and fill returns to 0. levelScore must be
            // positive or this loop never ends.
            int oldLevel = m_level;
			m_fill = value;
			
			// update current level
			while (m_fill >= levelScore )
			{
				m_level++;
				m_fill -= levelScore;
			}
			
			// if we are at max level quit
			if (m_maxLevel <= m_level)
			{
				// Overshoot is clamped, so a full pet always reads maxLevel with zero fill. Later
				// Fill changes are ignored until the level is reset.
				m_level = m_maxLevel;
				m_fill = 0;
			}

            if (m_level != oldLevel)
            {
                UpdateLevel();

                // Only play sounds if we went up, and put out proper events
                if (m_level > oldLevel)
                {
                    // Reaching max plays only the full sound and raises Filled, not GainedLevel.
                    if (m_maxLevel == m_level)
                    {
                        match3.PlaySound(fullSound);
                        OnFilled();
                    }
                    else if (oldLevel < m_level)
                    {
                        match3.PlaySound(levelSound);
                        OnGainedLevel();
                    }
                }
            }
			
			// This must run after UpdateLevel. UpdateLevel switches on every child renderer,
			// including top, and UpdateFill hides top again unless the pet is full.
			UpdateFill();
		}
	}

	
    protected virtual void OnGainedLevel()
	{
		// check null, guard against exceptions if there are no listeners
		if (null != GainedLevel)
			GainedLevel(this, new EventArgs());
	}
	
	protected virtual void OnFilled()
	{
		// check null, guard against exceptions if there are no listeners
		if (null != Filled)
			Filled(this, new EventArgs());
	}
	
	protected virtual void OnUsedPet(UsedPetArgs e)
	{
		// check null, guard against exceptions if there are no listeners
		if (null != UsedPet)
			UsedPet(this, e);
	}
	
	/// <summary>
	/// Everything stays hidden until the pet has a level. m_fillBase must be captured before the
	/// first UpdateFill, because fill positions are measured from it.
	/// </summary>
	void Start()
	{
		// remember where the pet rests
		m_basePosition = transform.position;
		
		// turn off things by default
		levelDisplay.renderer.enabled = false;
		
		// turn off renderers on child objects
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renderers)
			r.enabled = false;
		
		// turn off colliders on child objects
		collider.enabled = false;

		
		// turn off the top component, becuase only applicable near fill
		top.renderer.enabled = false;
		
		// set the base position
		m_fillBase = fill.transform.position;
		
		// Force update the fill before hand
		UpdateFill();
	}
	
	public void Setup()
	{
		// Story mode caps pets at level 7, other modes at 10.
		m_maxLevel = match3.storyMode ? 7 : 10;
		m_fill = 0;
		m_level = 0;
		
        // Render the pet now, just to be safe
        UpdateFill();
        UpdateLevel();
			
		// Only set once Setup has subscribed, so Cleanup from OnDestroy does not unsubscribe a pet
		// that was never set up.
		m_hasListeners = true;
		
		// setup an initial next animation to run, timing should not be synchronized
		m_nextAnimation = UnityEngine.Random.Range(0.8f * animFrequency, 1.2f * animFrequency);
		
		// These events are static and shared by every board, so the handlers filter on the sender.
		Match3.MatchMade += MatchMade;
		if (null != destroyEffect)
			Match3.TileDestroyed += TileDestroyed;
		
        PopulateSounds();
	}
	
    /// <summary>
    /// Unset per-level use sounds fall back to the level 1 sound. If level 1 is unset, nothing is
    /// filled in.
    /// </summary>
    private void PopulateSounds()
    {
        if (null == useLevel1Sound)
            return;

        if (null == useLevel2Sound)
            useLevel2Sound = useLevel1Sound;

        if (null == useLevel3Sound)
            useLevel3Sound = useLevel1Sound;

        if (null == useLevel4Sound)
            useLevel4Sound = useLevel1Sound;

        if (null == useLevel5Sound)
            useLevel5Sound = useLevel1Sound;

        if (null == useLevel6Sound)
            useLevel6Sound = useLevel1Sound;

        if (null == useLevel7Sound)
            useLevel7Sound = useLevel1Sound;

        if (null == useLevel8Sound)
            useLevel8Sound = useLevel1Sound;

        if (null == useLevel9Sound)
            useLevel9Sound = useLevel1Sound;

        if (null == useLevel10Sound)
            useLevel10Sound = useLevel1Sound;
    }
	
	public void Cleanup()
	{
        m_fill = 0;
		m_level = 0;
		
        // Visually update pet too now
        UpdateFill();
        UpdateLevel();
		
		// TileDestroyed is removed under the same destroyEffect condition it was added with in
		// Setup.
		if (m_hasListeners)
		{
			Match3.MatchMade -= MatchMade;
			if (null != destroyEffect)
				Match3.TileDestroyed -= TileDestroyed;
		}
		
	}
	
	void OnDestroy()
	{
		Cleanup();
	}
	
	void Update()
	{
		M3AnimTexture anim = this.gameObject.GetComponentInChildren<M3AnimTexture>();
		// Single-frame textures have nothing to play, so the timer only runs for animated ones.
		if (null != anim && 1 < anim.actualFrames)
		{
			m_nextAnimation -= Time.deltaTime;
			if (0 >= m_nextAnimation)
			{
				anim.Play();
				m_nextAnimation = UnityEngine.Random.Range(0.8f * animFrequency, 1.2f * animFrequency);
			}
		}
	}
	
	// handler for events
	private void MatchMade(object sender, EventArgs e)
	{
		// convert non- event level stuff
		Match3 match3 = sender as Match3;
		MatchMadeArgs args = e as MatchMadeArgs;

		// Ignore matches from other boards. Sizes of 7 and above share match7Score, and anything
		// under 4 scores as a 3-match.
		if (null != match3 && match3 == this.match3 && null != args)
		{
			if (7 <= args.size)
				Fill += match7Score;
			else if (args.size == 6)
				Fill += match6Score;
			else if (args.size == 5)
				Fill += match5Score;
			else if (args.size == 4)
				Fill += match4Score;
			else
				Fill += match3Score;
		}
	}

    private void TileDestroyed(object sender, EventArgs e)
	{
		// convert non- event level stuff
		Match3 match3 = sender as Match3;
		TileDestroyedArgs args = e as TileDestroyedArgs;
		
		if (null != match3 && match3 == this.match3 && null != args)
		{
			// Only tiles destroyed by a pet get the effect.
			if (TileDestroyedArgs.DestroyType.PetDestroyed == args.destroyType)
			{
				GameObject effect =  Instantiate(destroyEffect.gameObject) as GameObject; 
				effect.transform.position = args.space.Tile.transform.position;
				M3Suicide suicide = effect.GetComponent<M3Suicide>();
				// The lifetime is shortened as the animation speed rises. The delay grows with
				// each IncreaseEffectDelay call, so successive effects stagger.
				suicide.lifetime /= match3.animSpeedModifier;
				suicide.delay = m_effectDelay;
				suicide.startEffect = true;
				suicide.enabled = true;
			}
		}
	}
	
	/// <summary>
	/// With effectDelay 0.015 and animSpeedModifier 1.5, each call adds 0.01 s to the next effect's
	/// delay.
	/// </summary>
	protected void IncreaseEffectDelay()
	{
		m_effectDelay += effectDelay/ match3.animSpeedModifier;
	}

	public void MouseLikeDown(Vector2 screenLocation, Camera mouseCamera)
	{
		m_isDragging = true;
		
		Ray mouseRay = mouseCamera.ScreenPointToRay(new Vector3(screenLocation.x, screenLocation.y));
		// The offset keeps the grab point fixed, so the pet does not jump to the cursor on press.
		m_dragOffset = m_basePosition - mouseRay.origin;
	}
	
    public void MouseLikeMove(Vector2 screenLocation, Camera mouseCamera, float moveTime)
	{
		Ray mouseRay = mouseCamera.ScreenPointToRay(new Vector3(screenLocation.x, screenLocation.y));
		Vector3 newPos = mouseRay.origin + m_dragOffset;
		// Dragging never changes depth.
		newPos.z = m_basePosition.z;
		transform.position = newPos;
	}
	
    public void MouseLikeUp(Vector2 screenLocation, Camera mouseCamera)
	{
		// A release off the board does nothing but snap back.
		int r = match3.GetRow(transform.position.y);
		int c = match3.GetCol(transform.position.x);
		if (0 <= r && match3.rows > r && 0 <= c && match3.cols > c)
		{
			if (ProcessDrop(r, c))
			{
				// Flurry reporting
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				
				// The report, the sound and the UsedPet event all read the current level, so they
				// must run before the reset below.
				parameters.Add("Pet Level", Level.ToString());
				parameters.Add("Pet Type", type.ToString());
				
				FlurryManager.ReportEvent("Used pet", parameters);
                
				PlayUseLevelSound();

				// do dispatch
				OnUsedPet(new UsedPetArgs(this, m_level, r, c));
				
				// reset the pet level
				m_fill = 0;
				// Zeroed directly, because the Fill setter never lowers the level.
				m_level = 0;
                UpdateFill();
                UpdateLevel();
				
				// The next use starts its effect stagger from zero.
				m_effectDelay = 0f;
			}
		}
		
		// do nothing by default, reset transform
		m_isDragging = false;
		// Drop or not, the pet always returns to its rest position.
		transform.position = m_basePosition;
	}
	
	// process drop returns true when it could be dropped, false when not
	// derived pets need to override this to make different types of pets work
	protected abstract bool ProcessDrop(int row, int col);
	
    /// <summary>
    /// Level 0 plays no sound.
    /// </summary>
    private void PlayUseLevelSound()
    {
        switch(m_level)
        {
            case 1:
                match3.PlaySound(useLevel1Sound);
                break;
            case 2:
                match3.PlaySound(useLevel2Sound);
                break;
            case 3:
                match3.PlaySound(useLevel3Sound);
                break;
            case 4:
                match3.PlaySound(useLevel4Sound);
                break;
            case 5:
                match3.PlaySound(useLevel5Sound);
                break;
            case 6:
                match3.PlaySound(useLevel6Sound);
                break;
            case 7:
                match3.PlaySound(useLevel7Sound);
                break;
            case 8:
                match3.PlaySound(useLevel8Sound);
                break;
            case 9:
                match3.PlaySound(useLevel9Sound);
                break;
            case 10:
                match3.PlaySound(useLevel10Sound);
                break;
        }
    }
    
    /// <summary>
    /// Level 0 hides the pet, its children, the full effect and the collider. Valid levels are 1 to
    /// 10, each with its own material.
    /// </summary>
    private void UpdateLevel()
    {
        if (0 >= m_level)
        {
            levelDisplay.renderer.enabled = false;
            Match3.ClearEffect(full);

            // turn off renderers on child objects
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
                r.enabled = false;

            // turn off colliders on child objects
            collider.enabled = false;
        }
        else
        {
            // turn on renderers on child objects
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
                r.enabled = true;

            // turn on colliders on child objects
            collider.enabled = true;

            switch (m_level)
            {
                case 1:
                    levelDisplay.renderer.material = level1;
                    break;
                case 2:
                    levelDisplay.renderer.material = level2;
                    break;
                case 3:
                    levelDisplay.renderer.material = level3;
                    break;
                case 4:
                    levelDisplay.renderer.material = level4;
                    break;
                case 5:
                    levelDisplay.renderer.material = level5;
                    break;
                case 6:
                    levelDisplay.renderer.material = level6;
                    break;
                case 7:
                    levelDisplay.renderer.material = level7;
                    break;
                case 8:
                    levelDisplay.renderer.material = level8;
                    break;
                case 9:
                    levelDisplay.renderer.material = level9;
                    break;
                case 10:
                    levelDisplay.renderer.material = level10;
                    break;
                default:
                    Debug.Log("This is very bad");
                    break;
            }
            // The full effect only runs at maxLevel, which is 7 in story mode.
            levelDisplay.renderer.enabled = true;

            // Start effect if filled
            if (m_maxLevel == m_level)
                Match3.StartEffect(full);
            else
                Match3.ClearEffect(full);
        }
    }

    /// <summary>
    /// Level 1 with no fill shows the fill lowered by the whole height. At maxLevel - 1 or above
    /// the fill sits at its base; the formula gives that same point at level maxLevel - 1 with zero
    /// fill.
    /// </summary>
    private void UpdateFill()
    {
        // Special case raised when there is no level
        if (m_level == 0)
        {
            top.renderer.enabled = false;
            bottom.renderer.enabled = false;
            fill.renderer.enabled = false;
            return;
        }

        // Bottom has no fill, so it shows at all times when there is a level
        bottom.renderer.enabled = true;

        // Show the top only when we are full
        top.renderer.enabled = (m_maxLevel == m_level);

        // Special case raised when the level is totally full
        if (m_maxLevel - 1 <= m_level)
        {
            // Show the fill at the normal position
            fill.transform.position = m_fillBase;
        }
        else
        {
            // Find out the height of the fill available
            float height = m_maxLevel * fill.transform.localScale.z;

            // find out the percentage filled
            float percentFilled = (m_level - 1 + (float)m_fill / (float)levelScore) / (float)(m_maxLevel - 2);

            // subtract fill percent from 1 to determine how much to lower the fill
            float percentBelow = 1f - percentFilled;

            // Example: maxLevel 10, level 5, fill 1, levelScore 3 gives (4 + 0.333) / 8 ≈ 0.54
            // filled, so the fill drops by about 0.46 × height.
            Vector3 pos = m_fillBase;
            pos.y -= percentBelow * height;
            fill.transform.position = pos;
        }
        
        // Make the fill visible
        fill.renderer.enabled = true;
    }
}
