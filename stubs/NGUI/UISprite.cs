// Stands in for NGUI's UISprite: a widget showing the sprite named spriteName from an atlas.
using UnityEngine;

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName = "";

    // NGUI sizes the sprite to whole screen pixels. Art is blank here, so the position and
    // scale are rounded to whole pixels.
    public void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
        Vector3 scale = transform.localScale;
        transform.localScale = new Vector3(Mathf.Round(scale.x), Mathf.Round(scale.y), scale.z);
    }
}
