using UnityEngine;

/// <summary>
/// Represents a single space on the grid, which essentially means
/// it contains the state of each position in the grid.
/// </summary>
public class GridSpace
{


    /// <summary>
    /// Flags set when this position has been matched.
    /// </summary>
    private bool        m_matchedHorizontal = false;
    /// <summary>
    /// Each direction has its own flag, so a tile in both a row and a column match keeps both until
    /// ClearMatches resets them together.
    /// </summary>
    private bool        m_matchedVertical   = false;

    /// <summary>
    /// The fixed world position of this grid space.
    /// </summary>
    private Vector3     m_position;


    /// <summary>
    /// The current type of tile currently set on this space, if any.
    /// </summary>
    private TileData    m_tileType;

    /// <summary>
    /// The Game Object representing the tile currently drawn on this space, if any.
    /// </summary>
    private GameObject  m_tile;


    /// <summary>
    /// Flag indicating marking stage, and whether or not position is marked
    /// for replacement, and counted as part of an external match.
    /// </summary>
    private bool        m_isMarked = false;

    /// <summary>
    /// The game object and script corresponding to the background tile played on this space, if any.
    /// </summary>
    private M3BackTile  m_backTile = null;


    /// <summary>
    /// Flag indicating whether or not the tile in this position is currently animating.
    /// </summary>
    private bool        m_isAnimating = false;
    /// <summary>
    /// The remaining delay in animations (greater than 0 means time remaining).
    /// </summary>
    private float       m_animationDelay = 0.0f;
    /// <summary>
    /// The duration of the animation.
    /// </summary>
    private float       m_animationDuration = 0.0f;
    /// <summary>
    /// The remaining duration of the animation (either 0 or less means it's not animating).
    /// </summary>
    private float       m_animationRemaining = 0.0f;
    /// <summary>
    /// The origin from which to animate.
    /// </summary>
    private Vector3     m_animationOrigin = Vector3.zero;



    /// <summary>
    /// Initializes a new grid space, specifying its position, backtile, and its place in the hierarchy.
    /// </summary>
    /// <param name="position">The position corresponding to this grid space.</param>
    /// <param name="backTile">The back tile drawn behind this grid space.</param>
    /// <param name="root">The root under which this grid space and back tile exists in the scene hierarchy.</param>
    public GridSpace(Vector3 position, M3BackTile backTile, GameObject root)
    {
        m_position = position;

        if (null != backTile)
        {
            // The back tile passed in is only a template: each space instantiates and owns its own
            // copy, so marking one space never changes another.
            m_backTile = (Object.Instantiate(backTile.gameObject) as GameObject).GetComponent<M3BackTile>();
            m_backTile.transform.parent = root.transform;
            Vector3 pos = position;
            // Only x and y follow the grid space; z keeps the template's depth so the back tile
            // stays layered behind the tile as authored.
            pos.z = backTile.transform.position.z;
            m_backTile.transform.position = pos;
        }
    }

    /// <summary>
    /// The world position of this grid space on the screen.
    /// </summary>
    public Vector3 Position
    {
        get { return m_position; }
    }

    /// <summary>
    /// Whether or not this tile is still animating.
    /// </summary>
    public bool IsAnimating
    {
        get { return m_isAnimating; }
    }

    /// <summary>
    /// Whether or not this tile is close enough to consider it matched.
    /// </summary>
    public bool IsClose
    {
        // True once the animation is past its halfway point, e.g. duration 0.4 with 0.1 remaining
        // gives 0.25, which counts as close. During the start delay the remaining time equals the
        // duration, so the ratio is 1 and the tile is not close. The division is reached only
        // while animating, and Set starts an animation only when the duration is above zero.
        get { return (!m_isAnimating || (0.5f > (m_animationRemaining / m_animationDuration))); }
    }

    /// <summary>
    /// Whether or not the space has both a tile and back tile that are both marked.
    /// </summary>
    public bool IsMarked
    {
        // Unlike IsMarkedOrMarking, this also waits for the back tile to finish its mark
        // animation. A space without a back tile is never marked.
        get { return (m_isMarked && null != m_backTile && !m_backTile.IsAnimating); }
    }

    /// <summary>
    /// Whether or not the space has both a tile and back tile that are both marked or about to be marked.
    /// </summary>
    public bool IsMarkedOrMarking
    {
        get { return (m_isMarked && null != m_backTile); }
    }
    
    /// <summary>
    /// Whether or not any tile on this position can be moved.
    /// </summary>
    public bool CanMove
    {
        get { return !m_isAnimating; }
    }

    /// <summary>
    /// Whether or not this tile  is currently involved in a horizontal match.
    /// </summary>
    public bool IsMatchedHorizontal
    {
        get { return m_matchedHorizontal; }
    }

    /// <summary>
    /// Whether or not this tile is currently involved in a vertical match.
    /// </summary>
    public bool IsMatchedVertical
    {
        get { return m_matchedVertical; }
    }

    /// <summary>
    /// Whether or not this tile is currently involved in any sort of match.
    /// </summary>
    public bool IsMatched
    {
        get { return m_matchedHorizontal || m_matchedVertical; }
    }

    /// <summary>
    /// Sets this tile to be currently involved in a horizontal match.
    /// </summary>
    public void MatchHorizontal()
    {
        m_matchedHorizontal = true;
    }

    /// <summary>
    /// Sets this tile to be currently involved in a vertical match
    /// </summary>
    public void MatchVertical()
    {
        m_matchedVertical = true;
    }

    /// <summary>
    /// Clears any match flags on this tile
    /// </summary>
    public void ClearMatches()
    {
        m_matchedHorizontal = false;
        m_matchedVertical = false;
    }

    /// <summary>
    /// The Game Object representing the tile drawn on this space, if any.
    /// </summary>
    public GameObject Tile
    {
        get { return m_tile; }
    }

    /// <summary>
    /// The current type of tile set on this space, if any.
    /// </summary>
    public TileData TileType
    {
        get { return m_tileType; }

        set
        {
            // A type that is not its own template only produces a log message; it is still
            // assigned.
            if (null != value && value.tileTemplate != value)
            {
                Debug.Log("DANGER WILL ROBINSON!");
            }
            m_tileType = value;
        }
    }

    /// <summary>
    /// Removes the current background tile, if any.
    /// </summary>
    public void ClearBacktile()
    {
        // Relies on Unity's object truthiness, so a back tile that was already destroyed is
        // skipped. Destroy takes effect at the end of the frame.
        if (m_backTile)
        {
            Object.Destroy(m_backTile.gameObject);
        }
    }

    /// <summary>
    /// Sets this space as containing a particular type of tile, animating
    /// the tile to its position.
    /// </summary>
    /// <param name="tileType">The type of tile to set in this space, if any.</param>
    /// <param name="tile">The Game Object of the tile drawn in this space, if any.</param>
    /// <param name="animationDelay">The delay to wait before animating.</param>
    /// <param name="animationDuration">The length of time to animate.</param>
    public void Set(TileData tileType, GameObject tile, float animationDelay, float animationDuration)
    {
        // Goes through the property so the template check runs on every assignment.
        TileType = tileType;
        m_tile = tile;

        // A null tile stops any animation at once; the old timing fields are left as they were,
        // and nothing reads them until the next animated Set.
        if (null == tile)
        {
            m_isAnimating = false;
        }
        else if (0 < animationDuration)
        {
            m_isAnimating = true;

            m_animationDelay = animationDelay;
            m_animationDuration = animationDuration;
            m_animationRemaining = animationDuration;
            // The tile moves from wherever it currently sits, so a caller can place it anywhere,
            // such as above the grid, before calling Set.
            m_animationOrigin = tile.transform.position;
        }
        else
        {

            m_isAnimating = false;
            // A zero or negative duration snaps the tile into place with no animation, even if a
            // delay was given.
            tile.transform.position = m_position;
        }
    }

    /// <summary>
    /// Remove all traces of any tile currently set on this space.
    /// </summary>
    public void Clear()
    {
        ClearMatches();
        // The negative timings are never used, because a null tile skips both animation branches.
        Set(null, null, -1.0f, -1.0f);
    }

    /// <summary>
    /// Updates this space, and any tile within it.
    /// </summary>
    /// <param name="match3">The match 3 controller.</param>
    public void Update(Match3 match3)
    {
        // Any overshoot of the delay below zero is dropped, so animation starts on the following
        // frame. Both phases scale with animSpeedModifier.
        if (m_isAnimating)
        {
            // waiting for animation delay
            if (0 < m_animationDelay) m_animationDelay -= (Time.deltaTime * match3.animSpeedModifier);

            // animating (bounce into place)
            else
            {

                // For example, a modifier of 1.5 makes a 0.3 s animation finish in 0.2 s of real
                // time.
                m_animationRemaining -= (Time.deltaTime * match3.animSpeedModifier);

                if (0 >= m_animationRemaining)
                {
                    // Snaps exactly to the space position so no leftover interpolation offset
                    // remains.
                    m_tile.transform.position = m_position;
                    m_isAnimating = false;
                }
                else
                {
                    // Quadratic ease-out: the tile moves fast at first and slows as it arrives.
                    // Halfway through the time, opp is 0.5 and lerp becomes 0.75.
                    float lerp = (m_animationDuration - m_animationRemaining) / m_animationDuration;
                    float opp = 1 - lerp;
                    lerp = 1 - opp * opp;
                    m_tile.transform.position = m_animationOrigin + (m_position - m_animationOrigin) * lerp;

                }


            }
        }
    }

    /// <summary>
    /// Only toggles visibility; the marked state and the back tile's animation are unchanged.
    /// </summary>
    public void ShowBack(bool show)
    {
        if (null != m_backTile)
        {
            m_backTile.renderer.enabled = show;
        }
    }

    /// <summary>
    /// Marks this space as containing a tile that has been matched, and is
    /// ready to be replaced.
    /// </summary>
    public bool Mark(bool force)
    {
        // Returns true only when the state actually changes. An already marked space or one
        // without a back tile returns false. Force skips waiting for a running back tile
        // animation.
        if (null != m_backTile && !m_isMarked)
        {
            if (force || !m_backTile.IsAnimating)
            {
                m_isMarked = true;
                m_backTile.Mark();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Jumps right to the end of marking a space.
    /// </summary>
    public void MarkFast()
    {
        // Does not check the current marked state, so the back tile's MarkFast runs even if the
        // space was already marked.
        if (null != m_backTile)
        {
            m_isMarked = true;
            m_backTile.MarkFast();
        }
    }

    /// <summary>
    /// Removes the marked flag from this space, and any back tile if any.
    /// </summary>
    public bool UnMark(bool force)
    {
        if (null != m_backTile && m_isMarked)
        {
            if (force || !m_backTile.IsAnimating)
            {
                m_isMarked = false;
                m_backTile.UnMark();
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Mirror of MarkFast: it clears the flag and jumps the back tile to its unmarked state
    /// whatever the current state.
    /// </summary>
    public void UnMarkFast()
    {
        if (null != m_backTile)
        {
            m_isMarked = false;
            m_backTile.UnMarkFast();
        }
    }
}
