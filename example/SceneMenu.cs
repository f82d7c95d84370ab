// The menu's part of the scene (see Scene.cs).
using UnityEngine;

public partial class Scene
{
    void BuildMenu()
    {
    }
}
