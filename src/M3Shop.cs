using System;
using UnityEngine;

public class M3Shop : MonoBehaviour
{
    // editor controls
    public Match3 match3 = null;
    public M3AnimTexture door = null;
    public GameObject snow = null;
    public M3AudioClip doorSound = null;
    public GameObject sprite2x = null;
    public GameObject sprite3x = null;
    public GameObject[] altBackgrounds = null;

    // slots for the multiplier sprites
    private Vector3 firstMultiplierSlot = new Vector3(85.0f, -10.0f, 10.0f);
    private Vector3 secondMultiplierSlot = new Vector3(105.0f, -10.0f, 11.0f);

    private bool m_isFrozen;
    private float m_freezeTime;
    public bool IsFrozen { get { return m_isFrozen; } }

    private bool m_doublePoints;
    private float m_doubleTime;
    public bool doublePoints { get { return m_doublePoints; } }

    private bool m_triplePoints;
    private float m_tripleTime;
    public bool triplePoints { get { return m_triplePoints; } }

    /// <summary>
    /// The multipliers do not stack. Triple wins when both are active, so the scale is at most 3.
    /// </summary>
    public int pointScale { get { return m_triplePoints ? 3 : (m_doublePoints ? 2 : 1); } }
    public int goldScale { get { return m_triplePoints ? 3 : (m_doublePoints ? 2 : 1); } }

    private void OnGameSetup(object sender, EventArgs args)
    {
        Match3 sender_match3 = (Match3)sender;
        foreach (GameObject altbg in altBackgrounds) { altbg.active = false; }
        if (false == sender_match3.storyMode) { return; }
        // The selected store is 1-based. An index outside altBackgrounds leaves every background
        // off.
        int i = MapScreen.GetSelectedStore() - 1;
        if ((null != altBackgrounds) && (0 <= i) && (i < altBackgrounds.Length)) {
            altBackgrounds[i].active = true;
        }
    }

    /// <summary>Called when Match3 is created.</summary>
    private void Start()
    {
        // add events to hook door
        if (null != door)
        {
            door.SetFrame(0);
            // These door events are hooked only when a door is assigned, and OnDestroy unhooks
            // them under the same check.
            Match3.GameStarted += new EventHandler(this.PlayDoor);
            M3Customer.WaveEnded += new EventHandler(this.PlayDoor);
        }
        // turn off any effects
        Match3.ClearEffect(snow);
        // make sure the multipliers are not active
        sprite2x.active = false;
        sprite3x.active = false;
        // disable all shop backgrounds
        //  not necessary, but allows you to drop in the game scene for debugging
        foreach (GameObject altbg in altBackgrounds) { altbg.active = false; }
        // add event to enable the appropriate background
        Match3.GameSetup += new EventHandler(this.OnGameSetup);
        Match3.GameContinued += new EventHandler(this.OnGameSetup);
    }

    /// <summary>Stops timers and effects.</summary>
    public void Cleanup()
    {
        // Timers are zeroed but the flags stay set. The next Update takes each timer below zero
        // and ends the effect, clearing the snow as well.
        m_freezeTime = 0.0f;
        m_doubleTime = 0.0f;
        m_tripleTime = 0.0f;
    }

    /// <summary>Called when Match3 is destroyed.</summary>
    private void OnDestroy()
    {
        if (null != door)
        {
            Match3.GameStarted -= new EventHandler(this.PlayDoor);
            M3Customer.WaveEnded -= new EventHandler(this.PlayDoor);
        }
        Match3.GameSetup -= new EventHandler(this.OnGameSetup);
        Match3.GameContinued -= new EventHandler(this.OnGameSetup);
    }

    /// <summary>Called once per frame.</summary>
    private void Update()
    {
        if (m_isFrozen)
        {
            m_freezeTime -= Time.deltaTime;
            if (m_freezeTime <= 0.0f)
            {
                m_isFrozen = false;
                Match3.ClearEffect(snow);
            }
        }
        // Visibility is copied before the timers tick, so a sprite hides one frame after its
        // effect expires.
        sprite2x.active = m_doublePoints;
        sprite3x.active = m_triplePoints;
        if( m_triplePoints )
        {
            m_tripleTime -= Time.deltaTime;
            m_triplePoints = (0.0f < m_tripleTime);
        }
        if( m_doublePoints )
        {
            m_doubleTime -= Time.deltaTime;
            m_doublePoints = ( 0.0f < m_doubleTime );
        }
        // When only one multiplier remains visible, it moves into the first slot so no gap is
        // left.
        if( sprite2x.active != sprite3x.active )
        {
            if (sprite2x.active) { sprite2x.transform.localPosition = firstMultiplierSlot; }
            else { sprite3x.transform.localPosition = firstMultiplierSlot; }
        }
    }

    /// <summary>Adds a freeze effect.</summary>
    /// <param name="duration">How long before freeze wears off.</param>
    public void Freeze(float duration)
    {
        if( m_isFrozen )
        { // extend the duration
            // Stacked freezes add up. For example, 3 seconds left plus a new 5 gives 8 seconds.
            m_freezeTime += duration;
        }
        else
        {
            Match3.StartEffect(snow);
            m_isFrozen = true;
            m_freezeTime = duration;
        }
    }

    /// <summary>Adds plays door animation and sound.</summary>
    private void PlayDoor(object sender, EventArgs e)
    {
        if( null != match3 ) { match3.PlaySound(doorSound); }
        OpenDoor();
    }

    /// <summary>Plays the door animation.</summary>
    public void OpenDoor()
    {
        // A door that is already playing is not restarted.
        if ((null != door) && (false == door.IsPlaying)) { door.Play(); }
    }

    /// <summary>Adds a double point effect.</summary>
    /// <param name="duration">How long before the effect wears off.</param>
    public void DoublePoints(float duration)
    {
        if (m_doublePoints) { m_doubleTime += duration; }
        else
        {
            m_doublePoints = true;
            m_doubleTime = duration;
        }
        ShowMultiplierSprite(sprite2x);
    }

    /// <summary>Adds a triple point effect.</summary>
    /// <param name="duration">How long before the effect wears off.</param>
    public void TriplePoints(float duration)
    {
        if (m_triplePoints) { m_tripleTime += duration; }
        else
        {
            m_triplePoints = true;
            m_tripleTime = duration;
        }
        ShowMultiplierSprite(sprite3x);
    }

    /// <summary>Chooses if the sprite goes on the left or right.</summary>
    /// <param name="whichOne">Which sprite to turn on.</param>
    private void ShowMultiplierSprite(GameObject whichOne)
    {
        // This does nothing if both sprites are already shown or the requested one is already
        // visible. Otherwise the sprite takes the second slot only when the other one is showing.
        if ((sprite2x.active && sprite3x.active) || (whichOne.active)) { return; }
        if (sprite2x.active || sprite3x.active)
        {
            whichOne.transform.localPosition = secondMultiplierSlot;
        }
        else
        {
            whichOne.transform.localPosition = firstMultiplierSlot;
        }
        whichOne.active = true;
    }
}
