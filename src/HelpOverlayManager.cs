/*
 * Shows one-time tutorial overlays during a match-3 game: a mask, an optional arrow and localized
 * text. They cover how to play, customer orders, the pet's dragonfire, special tiles and the heart
 * meter. Game, customer, pet and heart-meter events arm per-tutorial flags, and Update counts each
 * armed tutorial's timer down and shows at most one overlay per frame, in a fixed priority.
 * Handlers for player actions retire a tutorial by making its timer negative and hide the
 * overlays. The three lifecycle events subscribed in Start decide each game whether help is on,
 * and OnGameStarted rebuilds every other subscription and timer.
 */
using UnityEngine;

public class HelpOverlayManager : MonoBehaviour
{
	/// <summary>
	/// Mirrors the helpEnabled preference, which is read again at each game setup, start and
	/// continue; while false, Update does nothing.
	/// </summary>
	private bool bHelpActive = false;

    public GameObject helpMaskHowToPlay;
    public GameObject helpMaskDragonfire;
    public GameObject helpMaskHearts;
    public GameObject helpMaskSpecialItems;
	public GameObject helpMaskCustomers;

	public GameObject arrow;
	public GameObject arrowRoot;
	public GameObject textRoot;
	public GameObject textBackground;

	public GameObject textDismiss;
	public UILabel textBody;

	public Match3 match3;

	/// <summary>
	/// Cooldown in seconds. Update holds it at 5 while any mask is visible and then counts it down,
	/// so a new tutorial can appear only about 5 seconds after the previous one closes.
	/// </summary>
	float m_timeLastDisplayed = 0.0f;
	/// <summary>
	/// Per-tutorial countdowns in seconds. A positive value means the tutorial can still fire. Zero
	/// or below means it has fired or was retired by the player doing the action, and nothing arms
	/// it again until SetAllEvents resets it.
	/// </summary>
	float m_timeListenForItemReadyTutorial;
	float m_timeListenForMatchTutorial;
	float m_timeListenForDragonfireTutorial;
	float m_timeListenForHeartsTutorial;
	float m_timeListenForSpecialItemsTutorial;
	
	/// <summary>
	/// An event sets one of these once that tutorial's trigger has happened; Update counts the
	/// matching timer down only while it is set.
	/// </summary>
	bool m_bListenForMatchTutorial = false;
	bool m_bListenForItemReadyTutorial = false;
	bool m_bListenForDragonfireTutorial = false;
	bool m_bListenForHeartsTutorial = false;
	bool m_bListenForSpecialItemsTutorial = false;

	// scales for resizing background, based on label size:
	Vector3 scaleTextBack_HowToPlay = new Vector3 (2.92f, 2.15f, 2.92f);
	Vector3 scaleTextBack_Dragonfire = new Vector3 (2.92f, 2.92f, 2.92f);
	Vector3 scaleTextBack_Customers = new Vector3 (2.92f, 2.15f, 2.92f);
	Vector3 scaleTextBack_Hearts = new Vector3 (2.92f, 2.92f, 2.92f);
	Vector3 scaleTextBack_Specials = new Vector3 (2.92f, 2.15f, 2.92f);

	//local positions for various overlay bits.
	//for text, separate from mask cause it doesn't move with the mask.
	Vector3 textHintPos = new Vector3 (0f, 158.0f, -1f);
	Vector3 howToPlayPos = new Vector3 (0f, -127.75f, 25.0f);
	/// <summary>
	/// Spacing in local units per board column (x) and per row (y); SetSpecialItemMaskLocation uses
	/// it to move the special-items mask onto a tile.
	/// </summary>
	float hintXoffset = 64.0f;
	float hintYoffset = -60.0f;

	Vector3 customerSlot1Pos = new Vector3 (-160f, -50f, 0f);
	Vector3 arrowSlot1Pos = new Vector3 (-250f, 0f, 0f);
	Vector3 customerSlot2Pos = new Vector3 (0f, -50f, 0f);
	Vector3 arrowSlot2Pos = new Vector3 (75f, 0f, 0f);
	Vector3 customerSlot3Pos = new Vector3 (160f, -50f, 0f);
	Vector3 arrowSlot3Pos = new Vector3 (250f, 0f, 0f);

	Vector3 textCustomerPos = new Vector3 (0f, 10f, -1f);

	Vector3 dragonfirePos = new Vector3 (0f, 40f, 0f);
	Vector3 textDragonfirePos = new Vector3 (0f, 30f, -1f);

	Vector3 heartsPos = new Vector3 (-4.64f, 0f, 0f);
	Vector3 textHeartsPos = new Vector3 (0f, 30f, -1f);

	Vector3 specialItemPos = new Vector3 (-160f, 55f, -1f);

	/// <summary>
	/// Board row of the latest game hint, taken from GameHintActive. It stays -1 until the first
	/// hint arrives, and HandleHintTutorial drops the how-to-play overlay while it is negative.
	/// </summary>
	private int m_hintRow = -1;
	
	//----------------------------------------------------------
	// Sets up game events
	//----------------------------------------------------------	
	void Start()
	{
		// These three lifecycle events stay subscribed until OnDestroy, even while the object is
		// deactivated, so each new game can switch help back on; SetAllEvents adds every other
		// event per game.
		Match3.GameSetup += OnGameSetup;
		Match3.GameContinued += OnGameContinued;
		Match3.GameStarted += OnGameStarted;

		DeactivateAllOverlays ();
	}

	/// <summary>
	/// Subscribes every gameplay handler and rearms each tutorial with its delay. OnGameStarted
	/// calls it after ClearAllEvents, because subscribing again without removing would run each
	/// handler twice. With a hintDelay of 3, the match and special-items tutorials wait 5 seconds
	/// once armed.
	/// </summary>
	void SetAllEvents()
	{
		Match3.MatchMade += OnMatchMade;
		Match3.GameHintActive += OnGameHintActive;
		Match3.GameHintEnded += OnGameHintEnded;
		Match3.TileDestroyed += OnTileDestroyed;
		Match3.GameStable += OnGameStable;
		Match3.AddedSpecialTile += OnAddedSpecialTile;

		M3Customer.ItemReady += OnItemReady;
		M3Customer.ItemDelivered += OnItemDelivered;
		M3Customer.WaveEnded += OnWaveEnded;
		M3Customer.CustomerPatienceDropping += OnCustomerPatienceDropping;

		M3Pet.GainedLevel += OnPetLevel;
		M3Pet.UsedPet += OnUsedPet;

		M3HeartMeter.Filled += OnFilledHeartMeter;
		M3HeartMeter.UsedHeartPower += OnUsedHeartMeter;

		m_timeListenForMatchTutorial = match3.hintDelay + 2f;
		m_timeListenForItemReadyTutorial = 5.0f;
		m_timeListenForDragonfireTutorial = 10.0f;
		m_timeListenForHeartsTutorial = 5.0f;
		m_timeListenForSpecialItemsTutorial = match3.hintDelay + 2f;
		m_timeLastDisplayed = 0f;
		m_bListenForMatchTutorial = false;
		m_bListenForItemReadyTutorial = false;
		m_bListenForDragonfireTutorial = false;
		m_bListenForHeartsTutorial = false;
		m_bListenForSpecialItemsTutorial = false;
	}

	void OnEnable()
	{
		DeactivateAllOverlays ();
	}

	/// <summary>
	/// The events are static, so both the lifecycle handlers and the per-game ones are removed
	/// here; otherwise the events would keep calling into this destroyed component.
	/// </summary>
	void OnDestroy()
	{
		Match3.GameStarted -= OnGameStarted;
		Match3.GameContinued -= OnGameContinued;
		Match3.GameSetup -= OnGameSetup;

		ClearAllEvents ();
	}

	//----------------------------------------------------------
	// Clear game events
	//----------------------------------------------------------	
	void ClearAllEvents()
	{
		// Hides every overlay and takes the board out of tutorial mode before removing the
		// per-game handlers. Removing a handler that is not subscribed has no effect, so repeated
		// calls change nothing further.
		bHelpActive = false;
		
		DeactivateAllOverlays ();

		match3.hintTutorialActive = false;
		match3.onlyStandardTiles = false;
		
		Match3.MatchMade -= OnMatchMade;
		Match3.GameHintActive -= OnGameHintActive;
		Match3.GameHintEnded -= OnGameHintEnded;
		Match3.TileDestroyed -= OnTileDestroyed;
		Match3.AddedSpecialTile -= OnAddedSpecialTile;
		Match3.GameStable -= OnGameStable;
		
		M3Customer.ItemReady -= OnItemReady;
		M3Customer.ItemDelivered -= OnItemDelivered;
		M3Customer.WaveEnded -= OnWaveEnded;
		M3Customer.CustomerPatienceDropping -= OnCustomerPatienceDropping;
		
		M3Pet.GainedLevel -= OnPetLevel;
		M3Pet.UsedPet -= OnUsedPet;
		
		M3HeartMeter.Filled -= OnFilledHeartMeter;
		M3HeartMeter.UsedHeartPower -= OnUsedHeartMeter;
	}

	void DeactivateAllOverlays()
	{
		// Each reference is null-checked, so this can run from Start and OnEnable whatever is
		// assigned; AnyMaskActive and the show methods use the same references without checks.
		if (null != arrowRoot)
			arrowRoot.SetActiveRecursively (false);
		if (null != textRoot)
			textRoot.SetActiveRecursively (false);

		if (null != helpMaskHowToPlay)
			helpMaskHowToPlay.SetActiveRecursively (false);
		if (null != helpMaskDragonfire)
			helpMaskDragonfire.SetActiveRecursively (false);
		if (null != helpMaskHearts)
			helpMaskHearts.SetActiveRecursively (false);
		if (null != helpMaskSpecialItems)
			helpMaskSpecialItems.SetActiveRecursively (false);
		if (null != helpMaskCustomers)
			helpMaskCustomers.SetActiveRecursively (false);

		if (null != textDismiss)
			textDismiss.SetActiveRecursively (false);
	}

	void OnGameHintActive(System.Object sender, System.EventArgs arg)
	{
		// The cast throws InvalidCastException if the event carries any other argument type.
		HintActiveArgs _hintArgs = (HintActiveArgs)arg; 
		m_hintRow = _hintArgs.row;
	}

	void OnGameHintEnded(System.Object sender, System.EventArgs arg)
	{

	}

	//----------------------------------------------------------
	// Verify there's nothing on screen obstructing our view. 
	// Has to come right after Match3.OnGameContinued()
	//----------------------------------------------------------	
	void OnGameContinued(System.Object sender, System.EventArgs arg)  
	{  
		// Reads the preference again so a change made while paused takes effect. Turning help off
		// removes the per-game handlers and deactivates this object, which also stops Update.
		bHelpActive = PlayerPrefsX.GetBool("helpEnabled", true);

		DeactivateAllOverlays();

		if (!bHelpActive)
		{
			ClearAllEvents();

			this.gameObject.active = false;
			return;
		}

		this.gameObject.active = true;
	}  

	//----------------------------------------------------------
	// Verify there's nothing on screen obstructing our view. 
	// Has to come right after Match3.OnGameStarted()
	//----------------------------------------------------------	
	void OnGameStarted(System.Object sender, System.EventArgs arg)  
	{  
		// ClearAllEvents sets onlyStandardTiles to false, so the value OnGameSetup chose is saved
		// here and restored after the call.
		bool onlyStandardTiles = match3.onlyStandardTiles;
		ClearAllEvents();	// an earlier game's handlers go first, so that none is called twice
		match3.onlyStandardTiles = onlyStandardTiles;
		bHelpActive = PlayerPrefsX.GetBool("helpEnabled", true);
		
		DeactivateAllOverlays();

		if (!bHelpActive)
		{
			ClearAllEvents();
			
			this.gameObject.active = false;
			return;
		}

		SetAllEvents();

		this.gameObject.active = true;

		this.gameObject.transform.localPosition = Vector3.zero;

		// The match tutorial is armed at game start rather than by an event, and only when the
		// hintsEnabled preference is on and its timer has not been retired. hintTutorialActive
		// stays set until OnMatchMade, DismissTutorial or ClearAllEvents clears it.
		if (PlayerPrefsX.GetBool("hintsEnabled", true) && 
		    !m_bListenForMatchTutorial && m_timeListenForMatchTutorial > 0.0f)
		{
			match3.hintTutorialActive = true;
			m_bListenForMatchTutorial = true;
		}
	}  

	//----------------------------------------------------------
	// Verify there's nothing on board at start.
	//----------------------------------------------------------	
	void OnGameSetup(System.Object sender, System.EventArgs arg)   
	{  
		// Have to redo this, cause they'll change levels from the pause menu
		bHelpActive = PlayerPrefsX.GetBool("helpEnabled", true);
		
		DeactivateAllOverlays();
		
		if (!bHelpActive)
		{
			ClearAllEvents();
			
			this.gameObject.active = false;
			return;
		}
		
		// Limits the board to standard tiles for the new game; a first match, dismissing the
		// how-to-play overlay, or ClearAllEvents lifts the limit.
		match3.onlyStandardTiles = true;
	}  

	//----------------------------------------------------------
	// One of the dismiss callbacks has been called -- reset things
	//----------------------------------------------------------	
	void DismissTutorial()
	{
		// clean up hint
		if (helpMaskHowToPlay.active)
		{
			// These checks read which mask is showing, so they must run before
			// DeactivateAllOverlays hides it.
			match3.hintTutorialActive = false;
			match3.onlyStandardTiles = false;
		}

		// customer ready
		if (helpMaskCustomers.active)
		{
			// Dismissing the customers overlay retires that tutorial for the rest of the game and
			// stops listening to the item events.
			m_bListenForItemReadyTutorial = false;
			m_timeListenForItemReadyTutorial = -1f;
			
			M3Customer.ItemReady -= OnItemReady;
			M3Customer.ItemDelivered -= OnItemDelivered;
		}

		// Re-set locations, so we don't block on dismiss, etc...
		DeactivateAllOverlays ();
	}

	/// <summary>
	/// The first match retires the match tutorial whether or not its overlay appeared, and stops
	/// tracking hint rows. The overlays are hidden only when the how-to-play mask is the one
	/// showing.
	/// </summary>
	void OnMatchMade(System.Object sender, System.EventArgs e)
	{
		m_bListenForMatchTutorial = false;
		m_timeListenForMatchTutorial = -1;

		Match3.GameHintActive -= OnGameHintActive;

		match3.hintTutorialActive = false;
		match3.onlyStandardTiles = false;
		if (helpMaskHowToPlay.active)
		{
			DeactivateAllOverlays ();
		}
	}

	/// <summary>
	/// Arms the special-items tutorial on the first special tile; once the timer is negative, later
	/// tiles do nothing.
	/// </summary>
	void OnAddedSpecialTile(System.Object sender, System.EventArgs e)
	{
		if (!m_bListenForSpecialItemsTutorial && 
		    m_timeListenForSpecialItemsTutorial > 0f)
			m_bListenForSpecialItemsTutorial = true;
	}

	void OnTileDestroyed(System.Object sender, System.EventArgs e)
	{
		// Activated means the player used a special tile, which closes an open overlay; any other
		// destruction can move the tile, so the mask is placed again.
		TileDestroyedArgs _destroyArgs = (TileDestroyedArgs)e;

		if (helpMaskSpecialItems.active)
		{
			if (_destroyArgs.destroyType == TileDestroyedArgs.DestroyType.Activated)
				DeactivateAllOverlays ();
			else
				SetSpecialItemMaskLocation();
		}
		// they activated one before the tutorial showed up.  
		else if (_destroyArgs.destroyType == TileDestroyedArgs.DestroyType.Activated)
		{
			// Using a special tile before its overlay appears retires the tutorial.
			m_bListenForSpecialItemsTutorial = false;
			m_timeListenForSpecialItemsTutorial = -1f;
		}
	}

	void OnGameStable(System.Object sender, System.EventArgs e)
	{
		// Once the board settles, moves the mask onto the special tile's current cell.
		if (helpMaskSpecialItems.active)
			SetSpecialItemMaskLocation ();
	}
	
	void OnItemReady(System.Object sender, System.EventArgs e)
	{
		if (!m_bListenForItemReadyTutorial && 
		    m_timeListenForItemReadyTutorial > 0f)
			m_bListenForItemReadyTutorial = true;
	}
	
	void OnItemDelivered(System.Object sender, System.EventArgs e)
	{
		// Delivering an item retires the customer tutorial and unsubscribes both item events, so
		// it cannot arm again this game. Every overlay is hidden, not only the customers one.
		m_bListenForItemReadyTutorial = false;
		m_timeListenForItemReadyTutorial = -1f;
		
		M3Customer.ItemReady -= OnItemReady;
		M3Customer.ItemDelivered -= OnItemDelivered;
		
		DeactivateAllOverlays ();
	}	
	
	void OnCustomerPatienceDropping(System.Object sender, System.EventArgs e)
	{

	}
	
	void OnWaveEnded(System.Object sender, System.EventArgs e)
	{

	}
	
	void OnPetLevel(System.Object sender, System.EventArgs e)
	{
		if (!m_bListenForDragonfireTutorial && 
		    m_timeListenForDragonfireTutorial > 0f)
			m_bListenForDragonfireTutorial = true;
	}

	void OnUsedPet(System.Object sender, System.EventArgs e)
	{
		// Using the pet retires the dragonfire tutorial in the same way that OnItemDelivered
		// retires the customer tutorial.
		m_bListenForDragonfireTutorial = false;
		m_timeListenForDragonfireTutorial = -1f;

		M3Pet.GainedLevel -= OnPetLevel;
		M3Pet.UsedPet -= OnUsedPet;

		DeactivateAllOverlays ();
	}
	
	void OnFilledHeartMeter(System.Object sender, System.EventArgs e)
	{
		if (!m_bListenForHeartsTutorial && m_timeListenForHeartsTutorial > 0f)
			m_bListenForHeartsTutorial = true;
	}

	void OnUsedHeartMeter(System.Object sender, System.EventArgs e)
	{
		// Using the heart power retires the hearts tutorial in the same way.
		m_bListenForHeartsTutorial = false;
		m_timeListenForHeartsTutorial = -1f;

		M3HeartMeter.Filled -= OnFilledHeartMeter;
		M3HeartMeter.UsedHeartPower -= OnUsedHeartMeter;

		DeactivateAllOverlays ();
	}

	bool AnyMaskActive()
	{
		// Reads GameObject.active on the five masks only; the arrow, text and dismiss objects are
		// not checked.
		return helpMaskHowToPlay.active || helpMaskDragonfire.active || helpMaskHearts.active || 
				helpMaskSpecialItems.active || helpMaskCustomers.active;
	}

	void Update()
	{
		if (!bHelpActive)
			return;

		// Tutorials stop entirely in story mode when StoryLevelItem.selectedLevel is above 4.
		if (match3.storyMode && StoryLevelItem.selectedLevel > 4)
			return;

		if (AnyMaskActive())
		{
			// Returning here also pauses every tutorial timer while an overlay is up.
			m_timeLastDisplayed = 5f;
			return;
		}

		if (m_timeLastDisplayed > 0f)
		{
			m_timeLastDisplayed -= Time.deltaTime;
			return;
		}
		
		// The order sets the priority. Each Handle call ticks its own armed timer and returns
		// false unless it shows an overlay, and the first one that shows ends the chain for this
		// frame.
		if (HandleHintTutorial ())
			return;
		if (HandleCustomersTutorial ())
			return;
		if (HandleDragonfireTutorial ())
			return;
		if (HandleSpecialItemsTutorial ())
			return;
		if (HandleHeartsTutorial ())
			return;
	}

	bool HandleHintTutorial()
	{
		// The timer runs only while armed. On the frame it goes below zero the tutorial is
		// disarmed, and the negative timer keeps it from ever firing again.
		if (m_bListenForMatchTutorial && m_timeListenForMatchTutorial > 0f)
		{
			m_timeListenForMatchTutorial -= Time.deltaTime;
			
			if (0 > m_timeListenForMatchTutorial)
			{			
				m_bListenForMatchTutorial = false;
				// No hint row has been reported, so the tutorial is dropped for this game instead
				// of showing.
				if (m_hintRow < 0)
					return false;

				helpMaskHowToPlay.SetActiveRecursively (true);
				textDismiss.SetActiveRecursively (true);
				
				arrowRoot.SetActiveRecursively (false);
				arrowRoot.transform.localPosition = Vector3.zero;
				
				textRoot.SetActiveRecursively (true);
				textRoot.transform.localPosition = textHintPos;
				textBody.text = Language.Get ("HELP_HOWTOPLAY");
				textBackground.transform.localScale = scaleTextBack_HowToPlay;
				
				helpMaskHowToPlay.transform.localPosition = howToPlayPos;
				return true;
			}
		}
		return false;
	}

	bool HandleCustomersTutorial()
	{
		if (m_bListenForItemReadyTutorial && m_timeListenForItemReadyTutorial > 0f)
		{
			m_timeListenForItemReadyTutorial -= Time.deltaTime;
			
			if(0 > m_timeListenForItemReadyTutorial)
			{
				m_bListenForItemReadyTutorial = false;

				helpMaskCustomers.SetActiveRecursively (true);
				textDismiss.SetActiveRecursively (true);
								
				arrowRoot.SetActiveRecursively (true);
				textRoot.SetActiveRecursively (true);
				textRoot.transform.localPosition = textCustomerPos;
				textBody.text = Language.Get ("HELP_FILLINGORDERS");
				textBackground.transform.localScale = scaleTextBack_Customers;

				// check the active slots, and highlight "far" item    	
				if (match3.customers[0].ready)
				{
					// Slot 0 is tested first, then slot 1, and the last branch uses slot 2 without
					// testing it. Slot 0 plays the right-pointing arrow animation, and the other
					// two slots play the left one.
					arrow.GetComponent<Animation>().Play("tut_arrow_customer_right");
					arrowRoot.transform.localPosition = arrowSlot1Pos;
					helpMaskCustomers.transform.localPosition = customerSlot1Pos;
				}
				else if (match3.customers[1].ready)
				{
					arrow.GetComponent<Animation>().Play("tut_arrow_customer_left");
					arrowRoot.transform.localPosition = arrowSlot2Pos;
					helpMaskCustomers.transform.localPosition = customerSlot2Pos;
				}
				else
				{
					arrow.GetComponent<Animation>().Play("tut_arrow_customer_left");
					arrowRoot.transform.localPosition = arrowSlot3Pos;
					helpMaskCustomers.transform.localPosition = customerSlot3Pos;
				}
				return true;
			}
		}
		return false;
	}

	bool HandleDragonfireTutorial()
	{
		if (m_bListenForDragonfireTutorial && m_timeListenForDragonfireTutorial > 0f)
		{
			m_timeListenForDragonfireTutorial -= Time.deltaTime;
			
			if(0 > m_timeListenForDragonfireTutorial)
			{
				// Uses the same fire-once pattern as HandleHintTutorial, with a fixed mask
				// position, arrow animation and text position.
				m_bListenForDragonfireTutorial = false;
				
				helpMaskDragonfire.SetActiveRecursively (true);
				helpMaskDragonfire.transform.localPosition = dragonfirePos;
				textDismiss.SetActiveRecursively (true);
				
				arrowRoot.SetActiveRecursively (true);
				arrowRoot.transform.localPosition = Vector3.zero;
				arrow.GetComponent<Animation>().Play("tut_arrow_dragonfire");
				
				textRoot.SetActiveRecursively (true);
				textRoot.transform.localPosition = textDragonfirePos;
				textBody.text = Language.Get ("HELP_DRAGONFIRE");
				textBackground.transform.localScale = scaleTextBack_Dragonfire;
				return true;
			}
		}
		return false;
	}

	void SetSpecialItemMaskLocation()
	{
		// they deactivated it with another powerup?
		if (!helpMaskSpecialItems.active)
			return;

		// tArr[0] is used as the special tile's row and tArr[1] as its column. For row 2, column 3
		// the offset is (3×64, 2×−60) = (192, −120), and added to specialItemPos it gives (32,
		// −65, −1).
		Vector3 vPos = Vector3.zero;
		int[] tArr = match3.FindSpecialTile();
		vPos.x = tArr[1] * hintXoffset;
		vPos.y = tArr[0] * hintYoffset;
		helpMaskSpecialItems.transform.localPosition = specialItemPos + vPos;
	}

	bool HandleSpecialItemsTutorial()
	{
		if (m_bListenForSpecialItemsTutorial && m_timeListenForSpecialItemsTutorial > 0f)
		{
			m_timeListenForSpecialItemsTutorial -= Time.deltaTime;
			
			if(0 > m_timeListenForSpecialItemsTutorial)
			{
				m_bListenForSpecialItemsTutorial = false;
				
				// The mask is activated before it is placed, because SetSpecialItemMaskLocation
				// returns early while the mask is inactive.
				helpMaskSpecialItems.SetActiveRecursively (true);
				SetSpecialItemMaskLocation ();
				textDismiss.SetActiveRecursively (true);
				
				arrowRoot.SetActiveRecursively (false);
				
				textRoot.SetActiveRecursively (true);
				textRoot.transform.localPosition = textHintPos;
				textBody.text = Language.Get ("HELP_SPECIALITEMS");
				textBackground.transform.localScale = scaleTextBack_Specials;
				return true;
			}
		}
		return false;
	}

	bool HandleHeartsTutorial()
	{
		if (m_bListenForHeartsTutorial && m_timeListenForHeartsTutorial > 0f)
		{
			m_timeListenForHeartsTutorial -= Time.deltaTime;
			
			if(0 > m_timeListenForHeartsTutorial)
			{
				// Uses the same fire-once pattern, with the hearts mask, arrow animation and text
				// positions.
				m_bListenForHeartsTutorial = false;
				
				helpMaskHearts.SetActiveRecursively (true);
				helpMaskHearts.transform.localPosition = heartsPos;
				textDismiss.SetActiveRecursively (true);
				
				arrowRoot.SetActiveRecursively (true);
				arrowRoot.transform.localPosition = Vector3.zero;
				arrow.GetComponent<Animation>().Play("tut_arrow_hearts");
				
				textRoot.SetActiveRecursively (true);
				textRoot.transform.localPosition = textHeartsPos;
				textBody.text = Language.Get ("HELP_FILLINGHEARTS");
				textBackground.transform.localScale = scaleTextBack_Hearts;
				return true;
			}
		}
		return false;
	}
}
