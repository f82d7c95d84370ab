using UnityEngine;

/// <summary>
/// <para>Remembers which state (window) an object is in, e.g. MainMenuManager.STORE_WINDOW.</para>
/// <para>Starts in state 0, or the one set in the scene.</para>
/// </summary>
public class StateMachine : MonoBehaviour
{
    public int currentState = 0;

    public void SetState(int newState)
    {
        currentState = newState;
    }
}
