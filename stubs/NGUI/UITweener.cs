// Stands in for NGUI's UITweener: while enabled it plays once over duration seconds, hands
// each step's factor (0 to 1) to OnUpdate, and disables itself at the end. Reset rewinds it.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method
    {
        Linear,
    }

    public enum Style
    {
        Once,
    }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float duration = 1f;

    float mFactor;

    void Update()
    {
        mFactor = duration > 0f ? Mathf.Clamp01(mFactor + Time.deltaTime / duration) : 1f;
        OnUpdate(mFactor);
        if (mFactor >= 1f)
        {
            enabled = false;
        }
    }

    public void Reset()
    {
        mFactor = 0f;
    }

    protected abstract void OnUpdate(float factor);
}
