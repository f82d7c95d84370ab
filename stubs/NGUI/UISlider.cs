// Stands in for NGUI's UISlider: sliderValue runs from 0 to 1, and every change of it sends
// functionName with the new float to eventReceiver.
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";

    float mValue = 1f;

    public float sliderValue
    {
        get { return mValue; }
        // Unlike NGUI's slider, this moves no foreground or thumb.
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue != v)
            {
                mValue = v;
                if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
                {
                    eventReceiver.SendMessage(functionName, mValue, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
