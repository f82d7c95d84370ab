using UnityEngine;

/// <summary>
/// A script to help handle sound effects and music.
/// </summary>
public class M3AudioClip : MonoBehaviour
{
	public AudioClip clip;
    /// <summary>
    /// The maximum allowed to play at any one time.
    /// <= 0 means unlimited.
    /// </summary>
    public int playLimit = 1;

    // Time left to go on currently playing instances of this audio clip.
    private float[] m_playTimeRemaining = null;

    private void Awake()
    {
		// Tracking slots exist only for a positive limit with a clip set. Otherwise Play is never
		// rate-limited.
		if(0 < playLimit && null != clip)
        {
            m_playTimeRemaining = new float[playLimit];
            for (int i = 0; i < playLimit; i++)
            {
                // A value of zero or below marks a slot as free.
                m_playTimeRemaining[i] = -1.0f;
            }
        }
    }

    /// <summary>
    /// Updates play timers.
    /// </summary>
    void Update()
    {
        if (null != m_playTimeRemaining)
        {
            for (int i = 0; i < m_playTimeRemaining.Length; i++)
            {
                // Free slots are left alone so they never count down further.
                if (0.0f < m_playTimeRemaining[i])
                {
                    m_playTimeRemaining[i] -= Time.deltaTime;
                }
            }
        }
    }

    /// <summary>
    /// Tries to play the audio clip, following the play limit, if any.
    /// If no more instances of the clip are allowed to play, this will
    /// return false.
    /// </summary>
    /// <param name="source">The audio source to use for playback.</param>
    /// <param name="volume">The scale to use for playback.</param>
    /// <returns>True if clip started playing, otherwise false.</returns>
    public bool Play(AudioSource source, float volume)
    {
        if (null == m_playTimeRemaining)
        {
            if (null == clip) return false;
            source.PlayOneShot(clip, volume);
            return true;
        }

        // A free slot is reserved for the clip's length in seconds. When every slot is busy,
        // nothing plays and false is returned.
        for (int i = 0; i < m_playTimeRemaining.Length; i++)
        {
            if (0.0f >= m_playTimeRemaining[i])
            {
                m_playTimeRemaining[i] = clip.length;
                source.PlayOneShot(clip, volume);
                return true;
            }
        }

        return false;
    }
}
