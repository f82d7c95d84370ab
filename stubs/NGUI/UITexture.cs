// Stands in for NGUI's UITexture: a widget drawing a whole texture through its material.
using UnityEngine;

public class UITexture : UIWidget
{
    public Material material;
}
