// Stands in for NGUI's UIImageButton: a button that swaps its target sprite when pressed.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;

    void OnPress(bool isPressed)
    {
        if (enabled && target != null)
        {
            target.spriteName = isPressed ? pressedSprite : normalSprite;
        }
    }
}
