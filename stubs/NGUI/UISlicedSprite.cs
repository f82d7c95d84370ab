// Stands in for NGUI's UISlicedSprite: a sprite drawn in nine slices so it can stretch.
public class UISlicedSprite : UISprite
{
}
