/*
 * Turns game events into short-lived floating images. This object works as a template: Awake hides
 * it, and MakePopup clones the whole game object, puts a texture on the clone, plays its animation
 * and hands it to an M3Suicide component with a lifetime. Setup subscribes the handlers once to
 * static events on Match3, M3Customer and AwardBonusArgs, and OnDestroy undoes those
 * subscriptions. Each handler picks a texture from a count or size in its event arguments. It
 * places the image relative to the board origin, a grid space or a customer, then calls MakePopup.
 */
using System;
using UnityEngine;

public class M3Popups : MonoBehaviour 
{
    // Editor settings
    public Match3 match3;
	public Texture match3Tex;
	public Texture match4Tex;
	public Texture match5Tex;
	public Texture match6Tex;
    public Texture match7Tex;
    public Texture comboTex;
	public Texture combo2Tex;
	public Texture combo3Tex;
	public Texture combo4Tex;
    public Texture chain2Tex;
	public Texture chain3Tex;
    public Texture chain4Tex;
    public Texture item1Heart;
    public Texture item2Heart;
    public Texture item3Heart;
    public Texture item4Heart;
    public Texture allItem1Heart;
    public Texture allItem2Heart;
    public Texture allItem3Heart;
    public Texture allItem4Heart;
    public Texture LevelComplete;
	
	/// <summary>
	/// Popups over a single match or customer are moved by one zOffset, while board-wide popups
	/// (chain, combo, wave, level, award) are moved by twice this. With the default -4 they end up
	/// at z -4 and -8 relative to their anchor.
	/// </summary>
	public float zOffset = -4.0f;
	public float matchLifetime = 0.5f;
	public float comboLifetime = 0.7f;
    public float chainLifetime = 1.0f;
    public float itemLifetime = 1.0f;
    public float allItemLifetime = 1.2f;
    public float awardLifetime = 1.0f;
	
	// Internal
    private bool m_hasListeners = false;	// used to guard against null references
	
	// hide the template popup until copies are made from it
	void Awake()
	{
        // Clones run Awake as well, so they also start hidden; MakePopup turns the renderer back
        // on after cloning, but the collider stays off.
        renderer.enabled = false;
        collider.enabled = false;
	}
	public void Setup()
	{
		// Calling Setup again after a successful subscription does nothing, so handlers never
		// stack up. If match3 is still null, nothing is subscribed, the flag stays false, and a
		// later call can try again.
		if (null != match3 && !m_hasListeners)     // Setup runs at every new game: listen once
		{
			m_hasListeners = true;
			
			Match3.ChainMade += ChainMade;
			Match3.ComboMade += ComboMade;
			Match3.MatchMade += MatchMade;
            M3Customer.StoryLevelComplete += StoryLevelComplete;
            M3Customer.ItemDelivered += ItemDelivered;
            M3Customer.WaveEnded += WaveEnded;
            AwardBonusArgs.AwardBonus += AwardBonus;
		}
	}
	
	void OnDestroy()
	{
		// Unsubscribes only when Setup actually subscribed; otherwise the handlers were never
		// attached.
		if (m_hasListeners)
		{
			Match3.ChainMade -= ChainMade;
			Match3.ComboMade -= ComboMade;
			Match3.MatchMade -= MatchMade;
            M3Customer.StoryLevelComplete -= StoryLevelComplete;
            M3Customer.ItemDelivered -= ItemDelivered;
            M3Customer.WaveEnded -= WaveEnded;
            AwardBonusArgs.AwardBonus -= AwardBonus;
		}
	}

    // handler for events
    private void ChainMade(object sender, EventArgs e)
    {
        // convert non- event level stuff
        Match3 match3 = sender as Match3;
        ChainMadeArgs args = e as ChainMadeArgs;

        // The popup is placed relative to whichever Match3 raised the event. Chain textures are
        // numbered one above size: size 1 shows chain2Tex, 2 shows chain3Tex, and 3 or more share
        // chain4Tex. A size of zero or less shows nothing.
        if (null != match3 && null != args && 0 < args.size)
        {
            Texture tex = null;
            switch (args.size)
            {
                case 1:
                    tex = chain2Tex;
                    break;
                case 2:
                    tex = chain3Tex;
                    break;
                default:
                    tex = chain4Tex;
                    break;

            }

            if (null != tex)
            {
                Vector3 pos = match3.transform.position;
                // Raised by 0.2 of the board height above the board origin, so a gameHeight of 10
                // gives +2.
                pos.y += 0.2f * match3.gameHeight;
                pos.z += 2.0f * zOffset;
                MakePopup(pos, tex, chainLifetime);
            }
        }
    }

    // handler for events
    private void ComboMade(object sender, EventArgs e)
    {
        // convert non- event level stuff
        Match3 match3 = sender as Match3;
        ComboMadeArgs args = e as ComboMadeArgs;

        // Combos smaller than 2 are ignored. Size 2 maps to combo2Tex, 3 to combo3Tex, and 4 or
        // more to combo4Tex.
        if (null != match3 && match3 == this.match3 && null != args && 2 <= args.size)
        {
            Texture tex = null;
            switch (args.size)
            {
                case 2:
                    tex = combo2Tex;
                    break;
                case 3:
                    tex = combo3Tex;
                    break;
                default:
                    tex = combo4Tex;
                    break;
            }

            if (null != tex)
            {
                Vector3 pos = match3.transform.position;
                pos.y -= 0.1f * match3.gameHeight;
                pos.z += 2.0f * zOffset;
                MakePopup(pos, tex, comboLifetime);
            }

            // The generic combo image is shown in addition to the numbered one, 0.15 board heights
            // lower (at -0.25 instead of -0.1).
            if (null != comboTex)
            {
                Vector3 pos = match3.transform.position;
                pos.y -= 0.25f * match3.gameHeight;
                pos.z += 2.0f * zOffset;
                MakePopup(pos, comboTex, comboLifetime);
            }
        }
    }

    // handler for events
    private void MatchMade(object sender, EventArgs e)
    {
        // convert non- event level stuff
        Match3 match3 = sender as Match3;
        MatchMadeArgs args = e as MatchMadeArgs;

        // Matches below 3 are ignored, and every size of 7 or more reuses match7Tex.
        if (null != match3 && match3 == this.match3 && null != args && 3 <= args.size)
        {
            Texture tex = null;
            switch (args.size)
            {
                case 3:
                    tex = match3Tex;
                    break;
                case 4:
                    tex = match4Tex;
                    break;
                case 5:
                    tex = match5Tex;
                    break;
                case 6:
                    tex = match6Tex;
                    break;
                default:
                    tex = match7Tex;
                    break;
            }

            if (null != tex)
            {
                GridSpace space = null;
                if (args.horizontal)
                {
                    // Moves size/2 cells along the match direction using integer division. A
                    // horizontal match of size 5 at column 2 lands on column 4; a size 4 match at
                    // column 2 also lands on column 4.
                    space = match3.GetGridSpace(args.row, args.col + args.size / 2);
                }
                else
                {
                    space = match3.GetGridSpace(args.row + args.size / 2, args.col);
                }

                // When no grid space is returned, the popup is skipped.
                if (null != space)
                {
                    Vector3 pos = space.Position;
                    pos.z += zOffset;
                    MakePopup(pos, tex, matchLifetime);
                }
            }
        }
    }

    // handler for events
    private void ItemDelivered(object sender, EventArgs e)
    {
        // convert non- event level stuff
        ItemDeliveredArgs args = e as ItemDeliveredArgs;
        
        // One to three hearts map directly to a texture; four or more share item4Heart. The popup
        // sits on the delivering customer.
        if (null != args && 0 < args.numHearts)
        {
            Texture tex = null;
            switch (args.numHearts)
            {
                case 1:
                    tex = item1Heart;
                    break;
                case 2:
                    tex = item2Heart;
                    break;
                case 3:
                    tex = item3Heart;
                    break;
                default:
                    tex = item4Heart;
                    break;
            }

            if (null != tex)
            {
                Vector3 pos = args.customer.transform.position;
                pos.z += zOffset;
                MakePopup(pos, tex, itemLifetime);
            }
        }
    }

    // handler for events
    private void WaveEnded(object sender, EventArgs e)
    {
        // convert non- event level stuff
        WaveEndedArgs args = e as WaveEndedArgs;
        
        // Same heart mapping as ItemDelivered, but it uses the lowest heart count of the wave and
        // is anchored to the board instead of a customer.
        if (null != args && 0 < args.minHearts)
        {
            Texture tex = null;
            switch (args.minHearts)
            {
                case 1:
                    tex = allItem1Heart;
                    break;
                case 2:
                    tex = allItem2Heart;
                    break;
                case 3:
                    tex = allItem3Heart;
                    break;
                default:
                    tex = allItem4Heart;
                    break;
            }

            if (null != tex)
            {
                Vector3 pos = match3.transform.position;
                pos.y -= 0.1f * match3.gameHeight;
                pos.z += 2.0f * zOffset;
                MakePopup(pos, tex, allItemLifetime);
            }
        }

        // LevelComplete message.
        if (LevelComplete != null) 
        {
        	// Runs on every WaveEnded event whenever a LevelComplete texture is set, even if the
        	// arguments were missing or minHearts was zero. It appears one full board height above
        	// the board origin and reuses allItemLifetime.
        	Texture tex = LevelComplete;
        	Vector3 pos = match3.transform.position;
        	pos.y += match3.gameHeight;
        	pos.z += 2.0f * zOffset;
        	MakePopup(pos, tex, allItemLifetime);
        }
    }

    // Story level success reaction
    private void StoryLevelComplete(object sender, EventArgs e)
    {
        // Only fires in story mode. The base lifetime of 20 seconds is still divided by
        // animSpeedModifier in MakePopup.
        if (match3.storyMode && LevelComplete != null)
        {
            Texture tex = LevelComplete;
            Vector3 pos = match3.transform.position;
            pos.y += match3.gameHeight;
            pos.z += 2.0f * zOffset;
            MakePopup(pos, tex, 20.0f);
        }
    }

    // Show the popup of an awarded bonus
    private void AwardBonus(object sender, EventArgs e)
    {
        AwardBonusArgs args = e as AwardBonusArgs;

        // The texture comes from the event itself; the popup is centred on the board origin with
        // no vertical shift.
        if (null != args && null != args.popupTexture)
        {
            Vector3 pos = match3.transform.position;
            pos.z += 2.0f * zOffset;
            MakePopup(pos, args.popupTexture, awardLifetime);
        }
    }

    /// <summary>
    /// Clones this object, including its M3Popups component, so every popup starts from the
    /// template's material, animation and M3Suicide settings.
    /// </summary>
    private void MakePopup(Vector3 position, Texture tex, float lifetime)
    {
        // spawn another effect
        M3Popups copy = (Instantiate(gameObject) as GameObject).GetComponent<M3Popups>();
        copy.transform.position = position;
        copy.renderer.material.mainTexture = tex;
        // Integer division truncates the aspect ratio. 512x256 gives 2, while 300x100 gives 3,
        // which matches no case, so the template's UV settings are kept. A texture taller than it
        // is wide gives 0 and also keeps the template's UV settings.
        int aspectRatio = tex.width / tex.height;
        switch (aspectRatio)
        {
            case 1:
                // Each case widens the UV range symmetrically around the texture. A scale of 4
                // with offset -1.5 spans u from -1.5 to 2.5, so a square texture covers the middle
                // quarter of the quad's width; 2:1 covers the middle half, and 4:1 covers the
                // middle 1/1.2.
                copy.renderer.material.mainTextureOffset = new Vector2(-1.5f, 0.0f);
                copy.renderer.material.mainTextureScale = new Vector2(4.0f, 1.0f);
                break;
            case 2:
                copy.renderer.material.mainTextureOffset = new Vector2(-0.5f, 0.0f);
                copy.renderer.material.mainTextureScale = new Vector2(2.0f, 1.0f);
                break;
            case 4:
                copy.renderer.material.mainTextureOffset = new Vector2(-0.1f, 0.0f);
                copy.renderer.material.mainTextureScale = new Vector2(1.2f, 1.0f);
                break;
        }
        copy.renderer.enabled = true;
        copy.animation.Play();
        M3Suicide suicide = copy.GetComponent<M3Suicide>();
        // The lifetime is shortened by the speed modifier: a modifier of 2 turns a 1.0 lifetime
        // into 0.5.
        suicide.lifetime = lifetime / match3.animSpeedModifier;
        suicide.enabled = true;
    }
}
