/*
 * Runs one customer slot beside a Match3 board: it picks a customer tile type from the board's
 * active customers, pulls copies of matching destroyed tiles toward itself until the order is
 * full, drains patience over time, and slides the customer out when the item is delivered or
 * patience runs out. Board events (GameStarted, TileDestroyed) and the static events below drive
 * the slot, and every handler first checks that the sender belongs to this slot's board. Static
 * counters are shared by all slots and tally the current wave; when the last active customer
 * leaves, the wave or story level ends and UpdateGlobals retunes difficulty by level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class M3Customer : MonoBehaviour {
	/// <summary>
	/// Events from other boards are ignored by comparing their sender with this reference.
	/// </summary>
	public Match3 match3;
	public M3Shop shop;
	public GameObject fillBarBack;
	
	/// <summary>
	/// Z offsets are added to this object's z: fillZOffset places the fill bar and customerZOffset
	/// places the customer sprite.
	/// </summary>
	public float fillZOffset = 1.0f;
	public float customerZOffset = 2.0f;
	public float fullZOffset = -1.0f;

	/// <summary>
	/// Seconds for the arrive or leave slide; the delays below are waited out before the slide
	/// starts.
	/// </summary>
	public float animationDuration = 0.6f;
	private float m_animationRemaining;
	public float leaveDelay = 0.8f;
	public float arriveDelay = 0.0f;
	private float m_animationDelayRemaining;

	/// <summary>
	/// Units per second that pulled tiles travel, also scaled by the board's animSpeedModifier.
	/// </summary>
	public float tileMoveSpeed = 10.0f;
	
	/// <summary>
	/// Seconds for full patience to drain to zero when both patience modifiers are 1.
	/// </summary>
	public float baseWaitTime = 45.0f;
	private Color m_baseColor = Color.white;
	
	public GameObject[] hearts;
	private bool m_isFrozen = false;
	bool m_bTriggerRefresh = false;

	/// <summary>
	/// -1 means idle; a positive value counts down frames in UpdateCustomer before the board's
	/// EndGame is called.
	/// </summary>
	private int gameOverCountdown = -1;

	enum FlashState {
		Normal,
		GoingRed,
		Red,
		Restoring
	}
	private FlashState m_flashState = FlashState.Normal;
	private float m_flashTime = 0.0f;
	
	/// <summary>
	/// Shared by every M3Customer: the number of customers on screen, and per-rating tallies of
	/// those who left during the current wave.
	/// </summary>
	private static int s_activeCustomers;
	private static int s_failedCustomers;
	private static int s_oneHeartCustomers;
	private static int s_twoHeartCustomers;
	private static int s_threeHeartCustomers;
	private static int s_fourHeartCustomers;
	private static int s_levelsComplete;
	private static int s_ordersFilled;
	private static int s_generatedCustomers;

	/// <summary>
	/// Fires the story event first, then clears the board.
	/// </summary>
	protected virtual void OnStoryLevelComplete() {
		if (null != StoryLevelComplete)
			StoryLevelComplete(this, new System.EventArgs());

		match3.ClearBoard();
	}

	protected virtual void OnItemReady() {
		if (null != ItemReady)
			ItemReady(this, new EventArgs());
	}

	protected virtual void OnItemDelivered(ItemDeliveredArgs e) {
		if (null != ItemDelivered)
			ItemDelivered(this, e);
	}

	protected virtual void OnWaveEnded(WaveEndedArgs e) {
		if (null != WaveEnded)
			WaveEnded(this, e);
	}

	/// <summary>
	/// Every subscribed customer answers through CompleteItem, but only those still filling become
	/// full.
	/// </summary>
	static public void DoCompleteAllItems(object sender) {
		if (null != CompleteAllItems)
			CompleteAllItems(sender, new EventArgs());
	}

	public virtual void OnCustomerPatienceDropping() {
		if (null != CustomerPatienceDropping)
			CustomerPatienceDropping(this, new EventArgs());
	}

	/// <summary>
	/// Static events: every instance subscribes in Awake and unsubscribes in OnDestroy, so a
	/// handler sees events raised by customers of any board.
	/// </summary>
	public static event EventHandler StoryLevelComplete;
	public static event EventHandler ItemReady;
	public static event EventHandler ItemDelivered;
	public static event EventHandler WaveEnded;
	public static event EventHandler CompleteAllItems;
	public static event EventHandler CustomerPatienceDropping;

	public M3CompleteItem fullEffect;
	private GameObject m_deliveredEffect;
	
	public GameObject paymentGoldEffect;
	public GameObject paymentCrystalEffect;
	
	public int collectedTiles {
		get;
		set;
	}

	public int tilesToCollect {
		get;
		set;
	}

	/// <summary>
	/// Starts at 1 for a new customer, is capped at 1 by AddPatience and falls to zero or below as
	/// it drains.
	/// </summary>
	public float patience {
		get;
		set;
	}
	
	public bool ready {
		get {
			return FillState.Full == m_fillState;
		}
	}

	public bool served {
		get {
			return FillState.Delivered == m_fillState;
		}
	}
	
	public bool paysWithCrystals {
		get;
		set;
	}

	enum AnimState {
		None,
		Up,
		Down
	}
	private AnimState m_animState;

	enum FillState {
		None,
		Filling,
		Full,
		Delivered,
		Failed
	}
	/// <summary>
	/// Moves None to Filling on selection, Filling to Full in CheckFull, then Full to Delivered on
	/// delivery, or Filling or Full to Failed when patience runs out.
	/// </summary>
	private FillState m_fillState;

	// Added for story mode level req setup
	static public int levelsComplete
	{
		get { return s_levelsComplete; }
	}

	static public int customersServedLastGame
	{
		get { return s_ordersFilled; }
	}

	// Added so that we can restore this value
	// from the MapScreen Session conditions
	static public void RestoreCustomersServed(int nCount)
	{
		s_ordersFilled = nCount;
	}
	
	public TileData selected {
		get;
		set;
	}
	
	/// <summary>
	/// Copies of destroyed tiles still flying toward this slot; PullTile removes each on arrival.
	/// </summary>
	private List<GameObject> m_pulledTiles = new List<GameObject>();

	/// <summary>
	/// Resets all shared tallies for a new game; story mode takes its difficulty from MapScreen
	/// instead of the UpdateGlobals table.
	/// </summary>
	public static void SetLevel(Match3 match3, int level) {
		s_activeCustomers = 0;
		s_generatedCustomers = 0;
		s_failedCustomers = 0;
		s_oneHeartCustomers = 0;
		s_twoHeartCustomers = 0;
		s_threeHeartCustomers = 0;
		s_fourHeartCustomers = 0;
		s_ordersFilled = 0;

		s_levelsComplete = level;
		
		if (match3.storyMode)
		{
			MapScreen.SetupLevelRequirements(match3);
		}
		else
		{
			UpdateGlobals(match3);
		}
	}

	/// <summary>
	/// The slot starts hidden; hearts and the slot itself are shown by UpdateHearts once a customer
	/// is filling.
	/// </summary>
	private void Awake() {
		m_bTriggerRefresh = false;
		gameOverCountdown = -1;
		Match3.GameStarted += GameStarted;
		Match3.TileDestroyed += TileDestroyed;
		WaveEnded += new EventHandler(CompleteLevel);
		AddPatienceArgs.AddPatience += new EventHandler(AddPatience);
		CompleteAllItems += new EventHandler(CompleteItem);
		renderer.enabled = false;
		collider.enabled = false;
		foreach(GameObject heart in hearts) {
			heart.renderer.enabled = false;
			heart.collider.enabled = false;
		}
		if(null != selected) {
			Debug.Log("Customer was not null for object " + gameObject.name);
			selected = null;
		}
	}
	/// <summary>
	/// Served restores a slot that already delivered and hides it; otherwise the current selected
	/// customer re-enters from Filling with no arrive delay, and CheckFull runs in case restored
	/// counts already meet the order. Both paths need selected to be set.
	/// </summary>
	public void Restore(bool served)
	{
		if(served) {
			m_fillState = FillState.Delivered;
			m_animState = AnimState.None;
			renderer.enabled = false;
			foreach(GameObject heart in hearts) {
				heart.renderer.enabled = false;
			}
			selected.customer.renderer.enabled = false;
		} else {
			gameOverCountdown = -1;
			m_bTriggerRefresh = false;
			m_fillState = FillState.Filling;
			SelectCustomer();
			Update();
			CheckFull();
		}
	}

	/// <summary>
	/// Removing a freshly built delegate works because delegates compare equal by target and
	/// method.
	/// </summary>
	private void OnDestroy() {
		Match3.GameStarted -= GameStarted;
		Match3.TileDestroyed -= TileDestroyed;
		WaveEnded -= new EventHandler(CompleteLevel);
		AddPatienceArgs.AddPatience -= new EventHandler(AddPatience);
		CompleteAllItems -= new EventHandler(CompleteItem);
	}
	
	/// <summary>
	/// Only tiles destroyed while this slot is filling count: the tile must be collectable and of
	/// the selected type, or an activated gold bottle whose base tile is the selected type.
	/// </summary>
	private void TileDestroyed(object sender, EventArgs e) {
		Match3 m3 = sender as Match3;
		TileDestroyedArgs m3DestroyArgs = e as TileDestroyedArgs;
		if(null != m3 && m3 == match3 && null != m3DestroyArgs && FillState.Filling == m_fillState) {
			bool collectTile = m3DestroyArgs.CanCollect && m3DestroyArgs.tileType == selected;
			if(!collectTile && m3DestroyArgs.destroyType == TileDestroyedArgs.DestroyType.Activated) {
				M3GoldBottle bottle = m3DestroyArgs.tileType as M3GoldBottle;
				collectTile = null != bottle && bottle.baseTile == selected;
			}
			if(collectTile)
			{
				// A visible copy of the space's tile is what flies to the customer; PullTile
				// counts it on arrival.
				GameObject pulledTile = Instantiate(m3DestroyArgs.space.Tile) as GameObject;
				m_pulledTiles.Add(pulledTile);
				pulledTile.renderer.enabled = true;
			}
		}
	}

	private void GameStarted(object sender, EventArgs e) {
		Match3 m3 = sender as Match3;
		if(null != m3 && m3 == match3) {
			SelectCustomer();
		}
	}

	/// <summary>
	/// Any customer on the same board ending a wave makes every slot there pick a fresh customer,
	/// outside story mode only.
	/// </summary>
	private void CompleteLevel(object sender, EventArgs e) {
		M3Customer customer = sender as M3Customer;
		if (null != customer && customer.match3 == match3 && false == match3.storyMode) {
			selected = null;
			SelectCustomer();
		}
	}

	/// <summary>
	/// Patience is turned into whole hearts, the bonus is added, then converted back; e.g. 4
	/// hearts, patience 0.6 gives 2, plus 1 is 3, so patience becomes 0.75.
	/// </summary>
	private void AddPatience(object sender, EventArgs e) {
		if(FillState.Filling == m_fillState || FillState.Full == m_fillState) {
			AddPatienceArgs args = e as AddPatienceArgs;
			if(null != args) {
				int numHearts = (int)(patience * hearts.Length);
				numHearts += args.numHearts;
				patience = (float)numHearts / (float)hearts.Length;
				if(1.0f < patience)
				{
					patience = 1.0f;
				}
				UpdateHearts();
			}
		}
	}
	
	/// <summary>
	/// Selection is refused until at least three customers have been generated.
	/// </summary>
	public void StoryModeSelectCustomer() {
		
		if (s_generatedCustomers >= 3)
			SelectCustomer();
		else
			Debug.LogWarning("Less than 3 customers have been generated - ignoring story mode duplication request");
	}

	/// <summary>
	/// With no selected customer a new one is drawn and its order reset; with one already selected
	/// the same customer either re-enters (if filling or full) or is only tallied by patience.
	/// </summary>
	private void SelectCustomer() {
		int count = 0;
		bool fullCustomer = null != selected;
		s_generatedCustomers++;
		if(false == fullCustomer)
		{
			// Up to five random draws for a customer type not already claimed by another slot.
			while(5 > count && (null == selected || selected.selected)) {
				// See which customer remains available
				selected = match3.activeCustomers[Random.Range(0, match3.activeCustomers.Length)];
				count++;
			}
			// Falls back to a linear scan; if every type is claimed, selected is left at the last
			// entry.
			if(null != selected && selected.selected) {
				foreach(TileData activeCustomer in match3.activeCustomers) {
					selected = activeCustomer;
					if(false == selected.selected) {
						break;
					}
				}
			}
			collectedTiles = 0;
			// E.g. a tilesModifier of 1.5 with a base of 6 gives an order of 9 tiles.
			tilesToCollect = (int)(selected.customer.tilesModifier * s_baseTilesToCollect);
			patience = 1.0f;
		}

		if(false == fullCustomer || FillState.Filling == m_fillState || FillState.Full == m_fillState)
		{
			m_animState = AnimState.Up;
			m_animationRemaining = animationDuration;
			// -1 skips the arrive delay, so a re-entering customer starts sliding at once.
			m_animationDelayRemaining = fullCustomer ? -1.0f : arriveDelay;
			UpdateCustomer();
			selected.customer.renderer.enabled = true;
			m_fillState = FillState.Filling;
			UpdateFill();
			selected.colorBar.renderer.enabled = true;
			selected.customer.MakeSad ();
			UpdateHearts();
			s_activeCustomers++;
		} else {
			// Same thresholds as DeliverItem: below 0.25 is one heart, below 0.5 two, below 0.75
			// three.
			if(0.0f >= patience) {
				s_failedCustomers++;
			} else if(0.25f > patience) {
				s_oneHeartCustomers++;
			} else if(0.5f > patience) {
				s_twoHeartCustomers++;
			} else if(0.75f > patience) {
				s_threeHeartCustomers++;
			} else {
				s_fourHeartCustomers++;
			}
		}
		selected.selected = true;
		m_flashState = FlashState.Normal;
		m_flashTime = 0.0f;
		
		m_bTriggerRefresh = false;
		// Odds are a percentage compared against Random.Range(0, 100); story mode halves them.
		float fPayOdds = match3.storyMode ? 0.5f * match3.pctCustPayCrystals :
			match3.pctCustPayCrystals;

		// From the third customer on, each star threshold still above the collected crystals
		// multiplies the odds; e.g. base 10 halves to 5 and below all three becomes 5 × 2 × 1.75 ×
		// 1.5 = 26.25, while below one star after the third customer fixes it at 50.
		if(match3.storyMode && s_generatedCustomers >= 3) {
			int ncrysts = match3.crystalKeeper.crystals;

			// Should never be null unless story level is hacked :)
			MapScreen.LevelRequirements lr = MapScreen.GetCurrentLevelRequirements();
			if(lr != null) {
				if(lr.OneStar.Crystals > ncrysts) {
					fPayOdds *= 2.0f;
				}
				if(lr.TwoStar.Crystals > ncrysts) {
					fPayOdds *= 1.75f;
				}
				if(lr.ThreeStar.Crystals > ncrysts) {
					fPayOdds *= 1.5f;
				}
				if((lr.OneStar.Crystals > ncrysts) && (s_generatedCustomers > 3)) {
					fPayOdds = 50f;
				}
			}
		}
		paysWithCrystals = (Random.Range(0f, 100f) < fPayOdds);
		// The first child renderer is shown only for customers paying with crystals.
		selected.customer.transform.GetChild(0).renderer.enabled = paysWithCrystals;
		gameOverCountdown = -1;
	}
	
	/// <summary>
	/// Hides the customer, returns its type to the pool for other slots, and parks its sprite at
	/// the slide's start position below the slot.
	/// </summary>
	public void ResetCustomer() {
		collectedTiles = 0;
		patience = 0f;
		Match3.ClearEffect(fullEffect.transform.parent.gameObject);
		foreach(GameObject tile in m_pulledTiles) { Destroy(tile); }	// tiles still flying to a game left
		m_pulledTiles.Clear();
		if(null == selected) {
			return;		// a customer who left as the story's clock ran out is not replaced
		}
		Vector3 position = transform.position;
		position.z += customerZOffset;
		float spriteWidth = 10.0f * selected.customer.transform.localScale.z;
		float clipWidth = 10.0f * transform.localScale.z;
		float width = spriteWidth + clipWidth;
		position.y -= 0.5f * width;
		selected.customer.transform.position = position;
		selected.colorBar.renderer.enabled = false;
		selected.selected = false;
		selected.customer.renderer.material.color = m_baseColor;
		selected.customer.renderer.enabled = false;
		selected.customer.freezeEffect.renderer.enabled = false;
		m_bTriggerRefresh = false;
		selected = null;
	}

	/// <summary>
	/// Each frame: advance the slide, place the fill bar, drain patience, move pulled tiles, and
	/// track the freeze effect.
	/// </summary>
	private void Update() {
		if(null == selected || null == match3) {
			return;
		}
		if(null == selected.customer) {
			return;
		}
		UpdateCustomer();
		UpdateFill();
		if(null == selected || null == selected.customer)
		{
			return;
		}

		if(AnimState.None == m_animState) {
			if(FillState.Filling == m_fillState || FillState.Full == m_fillState) {
				// Patience does not drain while the full item is dragged or while the shop is
				// frozen.
				if(false == fullEffect.IsDragging) {
					if(null == shop || false == shop.IsFrozen) {
						// E.g. both modifiers at 1 and baseWaitTime 45 drain a full customer in 45
						// seconds; the level-0 board modifier of 0.8 stretches that to 56.25.
						patience -= Time.deltaTime * selected.customer.patienceModifier * match3.patienceModifier / baseWaitTime;
						if(0.0f >= patience) {
							m_fillState = FillState.Failed;
							m_animState = AnimState.Down;
							m_animationRemaining = animationDuration;
							m_animationDelayRemaining = leaveDelay;
							Match3.ClearEffect(fullEffect.transform.parent.gameObject);
							fullEffect.collider.enabled = false;
						}
					}
				}
			}
		}
		UpdateHearts();
		// PullTile returns true for each tile that arrives, so arrived tiles leave the list.
		m_pulledTiles.RemoveAll(PullTile);
		if(null != selected) {
			// m_isFrozen holds the previous frame's value, so the freeze effect is started or
			// cleared only when the state flips.
			bool isFrozen = null != shop && 
				shop.IsFrozen && 
					(FillState.Filling == m_fillState || FillState.Full == m_fillState) && 
					(AnimState.None == m_animState) && 
					null != selected.customer.freezeEffect;
			if(isFrozen && false == m_isFrozen) {
				selected.customer.freezeEffect.transform.position = selected.customer.transform.position + new Vector3(0.0f, 0.0f, -1.0f);
				Match3.StartEffect(selected.customer.freezeEffect);
			} else if(false == isFrozen && m_isFrozen) {
				Match3.ClearEffect(selected.customer.freezeEffect);
			}
			m_isFrozen = isFrozen;
		}
	}

	/// <summary>
	/// Moves a tile a fixed step toward this slot each frame and counts it once it is close; a gold
	/// bottle fills the whole order.
	/// </summary>
	private bool PullTile(GameObject tile) {
		Vector3 target = tile.transform.position - transform.position;
		float sqrDistance = target.sqrMagnitude;
		float amount = Time.deltaTime * tileMoveSpeed * match3.animSpeedModifier;
		// Arrival when the step exceeds about 95% of the remaining distance; e.g. speed 10,
		// modifier 1 and a 0.02 s frame step 0.2, so a tile within about 0.21 arrives.
		if(amount * amount > .9f * sqrDistance) {
			if(FillState.Filling == m_fillState) {
				if(null != tile.GetComponent<M3GoldBottle>()) {
					collectedTiles = tilesToCollect;
				} else {
					collectedTiles++;
				}
				CheckFull();
			}
			Destroy(tile);
			return true;
		} else {
			float distance = Mathf.Sqrt(sqrDistance);
			float newDist = distance - amount;
			// Scaling the offset keeps the direction and shortens it by one step; z is flattened
			// to this slot's depth.
			target *= newDist / distance;
			target.z = 0;
			tile.transform.position = target + transform.position;
		}
		return false;
	}

	private void CompleteItem(object sender, EventArgs e) {
		ImmediateFill();
	}
	
	/// <summary>
	/// Only a filling order is completed, so full, delivered or failed customers are unaffected.
	/// </summary>
	public void ImmediateFill() {
		if(FillState.Filling == m_fillState) {
			collectedTiles = tilesToCollect;
			CheckFull();
		}
	}

	/// <summary>
	/// The Full check keeps the ready effect, sound and ItemReady event from repeating.
	/// </summary>
	private void CheckFull() {
		if(collectedTiles >= tilesToCollect && FillState.Full != m_fillState) {
			m_fillState = FillState.Full;
			fullEffect.renderer.material = selected.completeItem;
			Match3.StartEffect(fullEffect.transform.parent.gameObject);
			fullEffect.collider.enabled = true;
			match3.PlaySound(selected.customer.itemReadySound);
			OnItemReady();
		}
	}

	/// <summary>
	/// Counts the order, plays the delivery feedback, starts the leave slide, and rates the
	/// customer in hearts from the remaining patience.
	/// </summary>
	public void DeliverItem() {
		
		s_ordersFilled ++;

		// Only the assignment is conditional; the indented lines after it always run.
		if (match3.storyModeEndGame == false)
			m_bTriggerRefresh = true;

			match3.PlaySound(selected.customer.itemDeliveredSound);
			selected.customer.MakeHappy ();
		
			if(null != selected.customer.deliveredEffect) {
				m_deliveredEffect = Instantiate(selected.customer.deliveredEffect) as GameObject;
				m_deliveredEffect.transform.position = selected.customer.transform.position + new Vector3(0.0f, 0.0f, 1.0f);
				Match3.StartEffect(m_deliveredEffect);
			}
		m_fillState = FillState.Delivered;
		Match3.ClearEffect(fullEffect.transform.parent.gameObject);
		fullEffect.collider.enabled = false;
		m_animState = AnimState.Down;
		m_animationRemaining = animationDuration;
		m_animationDelayRemaining = leaveDelay;
		int numHearts = 0;
		GameObject heartEffect = null;
		// E.g. patience 0.6 lies between 0.5 and 0.75, so the customer gives 3 hearts.
		if(0.25f > patience) {
			numHearts = 1;
			heartEffect = selected.customer.oneHeartEffect;
		} else if(0.5f > patience) {
			numHearts = 2;
			heartEffect = selected.customer.twoHeartEffect;
		} else if(0.75f > patience) {
			numHearts = 3;
			heartEffect = selected.customer.threeeHeartEffect;
		} else {
			numHearts = 4;
			heartEffect = selected.customer.fourHeartEffect;
		}
			
		if(null != heartEffect) {
			GameObject spawnedEffect = Instantiate(heartEffect) as GameObject;
			spawnedEffect.transform.position = selected.customer.transform.position - new Vector3(0.0f, 0.0f, 1.0f);
			M3Suicide timer = spawnedEffect.GetComponent<M3Suicide>();
			timer.startEffect = true;
			timer.enabled = true;
		}
		
		// Both payment effects must be set for either to spawn; each spawns at its template's own
		// position.
		if(null != paymentGoldEffect && null != paymentCrystalEffect)
		{
			GameObject spawnedEffect;
			if(paysWithCrystals)
			{
				spawnedEffect = (GameObject)Instantiate(paymentCrystalEffect);
				spawnedEffect.transform.position = paymentCrystalEffect.transform.position;
			}
			else
			{
				spawnedEffect = (GameObject)Instantiate(paymentGoldEffect);
				spawnedEffect.transform.position = paymentGoldEffect.transform.position;
			}
			
			// The "2flip" clip plays for four hearts, or three or more in story mode; otherwise
			// "1flip".
			if(4 == numHearts || (true == match3.storyMode && 3 <= numHearts))
			{
				spawnedEffect.animation.Play("2flip");
			}
			else
			{
				spawnedEffect.animation.Play("1flip");
			}
			
			M3Suicide timer = spawnedEffect.GetComponent<M3Suicide>();
			timer.startEffect = true;
			timer.enabled = true;
		}
		OnItemDelivered(new ItemDeliveredArgs(numHearts, this, selected.customer));
	}

	/// <summary>
	/// While the game-over countdown runs nothing else moves; when idle only the story refresh is
	/// handled; otherwise the customer slides up or down and, on finishing a leave, the slot is
	/// released and the wave may end.
	/// </summary>
	private void UpdateCustomer() {

		if(gameOverCountdown > 0) {
			gameOverCountdown--;
			if(0 >= gameOverCountdown) {
				match3.EndGame(true);
			}
			return;
		} else if(AnimState.None == m_animState) {
			// After a story-mode leave or delivery the slot empties once the delivered effect is
			// gone.
			if(match3.storyMode && m_bTriggerRefresh && false == match3.storyModeEndGame && null == m_deliveredEffect) {
				m_bTriggerRefresh = false;
				selected = null;
			}
			return;
		}
		bool down = AnimState.Down == m_animState;
		float translateAmount = 0.0f;
		// The delay counts down first; the slide only advances after it goes below zero.
		if(0.0f > m_animationDelayRemaining) {
			m_animationRemaining -= Time.deltaTime;
			if(0.0f > m_animationRemaining) {
				translateAmount = 1.0f;
				m_animState = AnimState.None;
				if(down) {
					if(0.0f >= patience) {
						match3.PlaySound(selected.customer.sadLeaveSound);
					} else {
						match3.PlaySound(selected.customer.happyLeaveSound);
					}
				} else {
					match3.PlaySound(selected.customer.arriveSound);
				}
			} else {
				// E.g. duration 0.6 with 0.3 left gives 0.5; a leave slide inverts this to move
				// down.
				translateAmount = (animationDuration - m_animationRemaining) / animationDuration;
			}
		} else {
			m_animationDelayRemaining -= Time.deltaTime;
		}
		if(down) {
			translateAmount = 1.0f - translateAmount;
		}
		
		// The slide spans the customer sprite's width plus this slot's; e.g. widths of 5 and 3
		// start the customer 4 below the slot and end 4 above.
		Vector3 position = transform.position;
		position.z += customerZOffset;
		float spriteWidth = 10.0f * selected.customer.transform.localScale.z;
		float clipWidth = 10.0f * transform.localScale.z;
		float width = spriteWidth + clipWidth;
		position.y -= 0.5f * width;
		position.y += translateAmount * width;
		selected.customer.transform.position = position;
		
		// Runs once, on the frame the leave slide finishes: releases the type and tallies the
		// customer's rating.
		if(down && AnimState.None == m_animState) {
			if(null != m_deliveredEffect) {
				Destroy(m_deliveredEffect);
				m_deliveredEffect = null;
			}
			selected.colorBar.renderer.enabled = false;
			selected.selected = false;
			selected.customer.renderer.material.color = m_baseColor;
			selected.customer.renderer.enabled = false;
			if(FillState.Failed == m_fillState) {
				s_failedCustomers++;
			} else if(0.25f > patience) {
				s_oneHeartCustomers++;
			} else if(0.5f > patience) {
				s_twoHeartCustomers++;
			} else if(0.75f > patience) {
				s_threeHeartCustomers++;
			} else {
				s_fourHeartCustomers++;
			}

			// In non-final section stories, just select a new customer now.. but don't end the level
			if (match3.storyMode && !match3.storyModeEndGame) {
				m_bTriggerRefresh = true;
			}

			// The last customer on screen to leave ends the wave; outside story mode a wave where
			// nobody was served ends the game.
			s_activeCustomers--;
			if(0 == s_activeCustomers) {
				int numServed = s_oneHeartCustomers + s_twoHeartCustomers + s_threeHeartCustomers + s_fourHeartCustomers;
				if(0 == numServed && !match3.storyMode) {
					match3.EndGame(true);
				} else {
					// The worst rating in the wave; any failed customer makes it 0.
					int minHearts = 0;
					if(0 == s_failedCustomers) {
						if(0 == s_oneHeartCustomers) {
							if(0 == s_twoHeartCustomers) {
								if(0 == s_threeHeartCustomers) {
									minHearts = 4;
								} else {
									minHearts = 3;
								}
							} else {
								minHearts = 2;
							}
						} else {
							minHearts = 1;
						}
					}
					// Outside story mode the tallies reset, the level rises and difficulty is
					// retuned before WaveEnded makes every slot on this board pick a new customer.
					if(!match3.storyMode) {
						s_failedCustomers = 0;
						s_oneHeartCustomers = 0;
						s_twoHeartCustomers = 0;
						s_threeHeartCustomers = 0;
						s_fourHeartCustomers = 0;
						s_levelsComplete++;
						UpdateGlobals(match3);
						OnWaveEnded(new WaveEndedArgs(numServed, minHearts));
					} else if(match3.storyModeEndGame && null == m_deliveredEffect ) {
						if (gameOverCountdown < 0) {
							gameOverCountdown = 60;
							OnStoryLevelComplete();
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Slides the colored bar left of its backing by the unfilled share of the order.
	/// </summary>
	private void	UpdateFill() {
		if(FillState.None == m_fillState || null == selected) {
			return;
		}
		
		// E.g. 3 of 9 tiles gives 1/3, moving the bar left by two thirds of its width; extra tiles
		// are clamped at full.
		float percentComplete = (float)collectedTiles / (float)tilesToCollect;
		if(1.0f < percentComplete) {
			percentComplete = 1.0f;
		}
		Vector3 position = fillBarBack.transform.position;
		position.z = transform.position.z + fillZOffset;
		float spriteWidth = 10.0f * selected.colorBar.transform.localScale.x;
		position.x -= (1.0f - percentComplete) * spriteWidth;
		selected.colorBar.transform.position = position;
	}
	
	private void UpdateFlash() {
		if(FillState.None == m_fillState || null == selected || false == selected.customer.renderer.enabled) {
			return;
		}
		switch(m_flashState) {
		case FlashState.Normal:
			if(false == m_isFrozen) {
				if(((FillState.Filling == m_fillState || FillState.Full == m_fillState) && 0.25f >= patience) || FillState.Failed == m_fillState) {
					m_flashState = FlashState.GoingRed;
					m_flashTime = 0.0f;
				}
			}
			break;
		case FlashState.GoingRed:
			m_flashTime += Time.deltaTime;
			if(0.3f <= m_flashTime) {
				m_flashState = FlashState.Red;
				m_flashTime = 0.3f;
			}
			float transitionAmount2 = 1.0f - 2*m_flashTime;
			Color flashColor = m_baseColor;
			flashColor.g *= transitionAmount2;
			flashColor.b *= transitionAmount2;
			selected.customer.renderer.material.color = flashColor;
			break;
		case FlashState.Red:
			if(FillState.Filling == m_fillState || FillState.Full == m_fillState || FillState.Delivered == m_fillState) {
				m_flashState = FlashState.Restoring;
				m_flashTime = 0.0f;
			}
			break;
		case FlashState.Restoring:
			m_flashTime += Time.deltaTime;
			if(0.3f <= m_flashTime) {
				m_flashState = FlashState.Normal;
				selected.customer.renderer.material.color = m_baseColor;
			} else {
				float transitionAmount = 0.4f + 2*m_flashTime;
				Color flashColor2 = m_baseColor;
				flashColor2.g *= transitionAmount;
				flashColor2.b *= transitionAmount;
				selected.customer.renderer.material.color = flashColor2;
			}
			break;
		}
	}
	/// <summary>
	/// Hearts show only while a customer is filling or full and not sliding.
	/// </summary>
	private void UpdateHearts() {
		if(AnimState.None != m_animState || FillState.None == m_fillState || FillState.Delivered == m_fillState || FillState.Failed == m_fillState) {
			renderer.enabled = false;
			foreach(GameObject heart in hearts) {
				heart.renderer.enabled = false;
			}
			return;
		}
		renderer.enabled = true;
		for(int index = 0; index < hearts.Length; ++index) {
			// Heart i shows while patience is at least i divided by the heart count; with 4 hearts
			// and patience 0.6, hearts 0 to 2 show.
			if(patience >= (float)index / (float)hearts.Length) {
				hearts[index].renderer.enabled = true;
			} else {
				// The sound and event fire only when a visible heart turns off, not on every frame
				// below its threshold.
				if(hearts[index].renderer.enabled) {
					hearts[index].renderer.enabled = false;
					match3.PlaySound(selected.customer.patienceSound);
					OnCustomerPatienceDropping();
				}
			}
		}
	}
	
	/// <summary>
	/// Scaled by each customer's tilesModifier in SelectCustomer; this value holds until
	/// UpdateGlobals or story setup changes it.
	/// </summary>
	public static int s_baseTilesToCollect = 9;
	/// <summary>
	/// Sets board speed, patience drain, hint rate and base order size from the levels completed so
	/// far.
	/// </summary>
	private static void UpdateGlobals(Match3 m3) {
		switch(s_levelsComplete) {
		case 0:
			m3.animSpeedModifier = 1.0f;
			m3.patienceModifier = 0.8f;
			m3.hintModifier = 1.0f;
			s_baseTilesToCollect = 6;
			break;
		case 1:
			m3.animSpeedModifier = 1.1f;
			m3.patienceModifier = 1.0f;
			m3.hintModifier = 0.9f;
			s_baseTilesToCollect = 7;
			break;
		case 2:
			m3.animSpeedModifier = 1.2f;
			m3.patienceModifier = 1.4f;
			m3.hintModifier = 0.8f;
			s_baseTilesToCollect = 9;
			break;
		case 3:
			m3.animSpeedModifier = 1.3f;
			m3.patienceModifier = 1.5f;
			m3.hintModifier = 0.7f;
			s_baseTilesToCollect = 12;
			break;
		case 4:
			m3.animSpeedModifier = 1.4f;
			m3.patienceModifier = 1.6f;
			m3.hintModifier = 0.4f;
			s_baseTilesToCollect = 15;
			break;
		case 5:
			m3.animSpeedModifier = 1.5f;
			m3.patienceModifier = 1.7f;
			m3.hintModifier = 0.35f;
			s_baseTilesToCollect = 18;
			break;
		case 6:
			m3.animSpeedModifier = 1.6f;
			m3.patienceModifier = 1.8f;
			m3.hintModifier = 0.3f;
			s_baseTilesToCollect = 21;
			break;
		case 7:
			m3.animSpeedModifier = 1.7f;
			m3.patienceModifier = 2.0f;
			m3.hintModifier = 0.25f;
			s_baseTilesToCollect = 24;
			break;
		case 8:
			m3.animSpeedModifier = 1.8f;
			m3.patienceModifier = 2.2f;
			m3.hintModifier = 0.2f;
			s_baseTilesToCollect = 27;
			break;
		// Beyond level 8 drain and order size keep growing; e.g. level 9 gives patience 4.0 and 30
		// tiles, continuing the +3 steps of the table.
		default:
			m3.animSpeedModifier = 2.0f;
			m3.patienceModifier = 2.2f + 0.2f*s_levelsComplete;
			m3.hintModifier = 0.2f;
			s_baseTilesToCollect = 2*(s_levelsComplete + 6);
			break;
		}
	}
}
