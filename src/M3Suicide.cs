using UnityEngine;

/// <summary>
/// <para>Gets rid of a spawned copy (an effect, a popup): once enabled it waits delay seconds,
/// starts the object's effect if startEffect is set, and destroys the object lifetime seconds later.</para>
/// <para>Left disabled on the templates that get copied.</para>
/// </summary>
public class M3Suicide : MonoBehaviour
{
    public float lifetime = 1.0f;
    public float delay = 0.0f;
    public bool startEffect = false;

    private float m_elapsed = 0.0f;
    private bool m_started = false;

    void Update()
    {
        m_elapsed += Time.deltaTime;

        if (!m_started && m_elapsed >= delay)
        {
            m_started = true;
            if (startEffect)
            {
                Match3.StartEffect(gameObject);
            }
        }

        if (m_started && m_elapsed >= delay + lifetime)
        {
            Destroy(gameObject);
        }
    }
}
