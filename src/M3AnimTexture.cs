using UnityEngine;

/// <summary>
/// Script for handling animating a sprite
/// </summary>
public class M3AnimTexture : MonoBehaviour
{
    /// <summary>
    /// Number of rows and columns in the sprite sheet
    /// </summary>
    public int rows = 1;
    public int cols = 1;
	
	/// <summary>
	/// Number of frames in the animation, if specified.  Use this
	/// if the animation has less frames than rows*cols, and each row
	/// still has the same number of columns (e.g. if the last row only
	/// contains 1 frame but the rows are all 5 columms wide, then you
	/// would want to set rows*cols=15 and numFrames=11)
	/// default is -1 to denote that this value is unset, and the rows*cols
	/// should be used.
	/// </summary>
	public int numFrames = -1;

    /// <summary>
    /// Indicates if the sprite should display in reverse
    /// </summary>
    public bool reverse = false;

    /// <summary>
    /// The number of frames to display per second
    /// </summary>
    public float framesPerSecond = 15;

    /// <summary>
    /// Loop the animation forever!
    /// </summary>
    public bool loop = false;

    /// <summary>
    /// Stop the animation at the last frame
    /// </summary>
    public bool stopAtEnd = false;

    /// <summary>
    /// Play the animation in both directions.
    /// </summary>
    public bool pingpong = false;


    private bool       m_isPlaying = false;
    private float      m_playTime = 0.0f;

	
	
	/// <summary>
	/// Gets the total number of frames in the animation
	/// taking into account whether numFrames was overridden.
	/// </summary>
	public int actualFrames
	{
		// A numFrames of zero or below falls back to the full sheet of rows times cols frames.
		get { return (0 >= numFrames) ? (rows * cols) : numFrames; }
	}

    public bool IsPlaying
    {
        get { return m_isPlaying; }
    }

    /// <summary>
    /// Initializes the animation and sets the animation texture to the first frame
    /// </summary>
    void Awake()
    {
        DisplayFrame(0);
    }

    /// <summary>
    /// Updates the animation
    /// </summary>
    void Update()
    {
        // if the animation is playing...
        if (m_isPlaying)
        {
            m_playTime += Time.deltaTime;

            // calculate duration of animation
            float duration = actualFrames / framesPerSecond;
            // Ping-pong plays forward then back, so one cycle takes twice as long. For example, 15
            // frames at 15 fps gives 1 s, or 2 s with ping-pong.
            if (pingpong)
            {
                duration *= 2f;
            }
            
            if (m_playTime >= duration)
            {
                if (loop)
                {
                    // Subtracts whole cycles in a loop, so a long frame spanning several cycles
                    // still keeps the correct remainder.
                    do
                    {
                        m_playTime -= duration;
                    } while (m_playTime >= duration);
                }
                else
                {
                    m_isPlaying = false;
                    // With stopAtEnd the final frame of the playback direction stays shown;
                    // otherwise it goes back to the first frame. Forward with 15 frames, the time
                    // gives frame 15, which is clamped to 14.
                    m_playTime = (stopAtEnd) ? duration : 0f;
                }
            }

            if (pingpong)
            {
                float pptime = m_playTime;
                float halfDuration = duration * 0.5f;
                // The second half of the ping-pong time plays the frames in the opposite order to
                // the first half.
                bool goingBackwards = pptime >= halfDuration;
                
                if (goingBackwards)
                {
                    pptime -= halfDuration;
                }

                if ((goingBackwards && reverse)
                ||  (!goingBackwards && !reverse))
                {
                    DisplayFrame((int)(pptime * framesPerSecond));
                }
                else
                {
                    DisplayFrame((int)((halfDuration - pptime) * framesPerSecond) );
                }
            }
            else if (reverse)
            {
                DisplayFrame((int)((duration - m_playTime) * framesPerSecond));
            }
            else
            {
                DisplayFrame((int)(m_playTime * framesPerSecond));
            }
        }
    }

    /// <summary>
    /// Sets the animation to the specified frame and stops the animation.
    /// </summary>
    public void SetFrame(int frame)
    {
        m_isPlaying = false;
        DisplayFrame(frame);
    }

    /// <summary>
    /// Starts the animation playing from the beginning
    /// </summary>
    public void Play()
    {
        // Calling Play while already playing does not restart the animation.
        if (!m_isPlaying)
        {
            m_isPlaying = true;
            m_playTime = 0.0f;
        }
    }

    /// <summary>
    /// Displays the specified frame of animation
    /// </summary>
    void DisplayFrame(int frame)
    {
        // clamp the frame range
        int f = frame;
        // Clamping absorbs the index of actualFrames produced exactly at the end of playback, and
        // any value passed to SetFrame.
        if (0 > f)
        {
            f = 0;
        }
        else if (f >= actualFrames)
        {
            f = actualFrames - 1;
        }

        // set the size of the texture
        Vector2 scale = new Vector2(1.0f / cols, 1.0f / rows);
        // Accessing renderer.material gives this renderer its own material instance, so other
        // objects sharing the material are unaffected.
        renderer.material.mainTextureScale = scale;

        // set the offset of the texture
        int row = (rows - 1) - (f / cols);
        // Texture offsets start at the bottom-left, so rows are flipped so that frame 0 is the
        // top-left cell. With 3 rows and 5 cols, frame 7 gives row 1, col 2 and an offset of (0.4,
        // 0.333).
        int col = f % cols;


        Vector2 offset = new Vector2( col * scale.x, row * scale.y );
        renderer.material.mainTextureOffset = offset;
    }
}
