// Stands in for NGUI's UIAtlas: the texture atlas a sprite is cut from. Art is blank here,
// so it holds nothing; sprites only pass it around.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
