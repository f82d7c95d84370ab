// Stands in for NGUI's UICheckbox: a click toggles isChecked, and every change of isChecked
// sends functionName with the new bool to eventReceiver. Before it starts, setting isChecked
// only changes startsChecked, the state it starts with.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
    public bool startsChecked = true;
    public GameObject eventReceiver;
    public string functionName = "OnActivate";

    bool mChecked;
    bool mStarted;

    public bool isChecked
    {
        get { return mStarted ? mChecked : startsChecked; }
        // Unlike NGUI's checkbox, this shows or hides no check sprite.
        set
        {
            if (!mStarted)
            {
                startsChecked = value;
            }
            else if (mChecked != value)
            {
                mChecked = value;
                if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
                {
                    eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    void Start()
    {
        mChecked = startsChecked;
        mStarted = true;
    }

    void OnClick()
    {
        if (enabled)
        {
            isChecked = !isChecked;
        }
    }
}
