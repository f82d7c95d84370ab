/*
 * Turns a press into a ButtonClick message carrying keyToSend to rootTarget; for non-negative keys
 * it also plays a one-shot 0.15-second shrink and ignores further presses until ResetButton
 * restores the starting scale and unlocks it.
 */
using UnityEngine;

public class KeylockButton : MonoBehaviour
{
    #region Members
    public GameObject rootTarget;
    public int keyToSend;
    #endregion
    #region Members
    bool clicked;
    Vector3 originalScale;
    TweenScale tween;
    #endregion
    void Start()
    {
        originalScale = gameObject.transform.localScale;

        tween = gameObject.AddComponent<TweenScale>();
        Vector3 smallScale = originalScale;
        tween.from = smallScale;
        // from keeps the full scale, while to halves X and Y but leaves Z unchanged.
        smallScale.Scale(new Vector3(0.5f, 0.5f, 1f));
        tween.to = smallScale;
        tween.method = UITweener.Method.Linear;
        tween.style = UITweener.Style.Once;
        tween.duration = 0.15f;
        tween.enabled = false;

        clicked = false;
    }

    void OnPress()
    {
        if (!clicked)
        {
            rootTarget.SendMessage("ButtonClick", keyToSend);
            // Negative keys still notify rootTarget but never shrink or lock the button.
            if (keyToSend >= 0)
            {
                tween.enabled = true;
                clicked = true;
            }
        }
    }

    void ResetButton()
    {
        gameObject.transform.localScale = originalScale;
        tween.Reset();
        tween.enabled = false;
        clicked = false;
    }
}
