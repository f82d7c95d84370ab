/*
 * Opens the on-screen keyboard with preset text, and Update logs the text once editing finishes.
 */
using UnityEngine;

public class TestKeyboardInput : MonoBehaviour {
	
	private TouchScreenKeyboard keyboard;
		
	public void ShowKeyboard()
	{ 
	    NGUIDebug.Log("ShowKeyboard called");
		keyboard = TouchScreenKeyboard.Open("hello world", TouchScreenKeyboardType.ASCIICapable);
	}
	
	void Update () {
		if (keyboard != null && keyboard.done)
		{
			NGUIDebug.Log("Keyboard text returned " + keyboard.text);
      		// Clearing the reference makes the text log only once per opening.
      		keyboard = null;
		}
	}
}
