/*
 * Holds a yes/no dialog's buttons and labels; subclasses call OnPopupClosed to raise the static
 * PopupClosed event shared by all instances.
 */
using UnityEngine;
using System;

public class DropDownDialog : MonoBehaviour 
{
	public static event EventHandler PopupClosed;

	public GameObject yesButton;
	public GameObject noButton;
	public UILabel textLabel;
	public UILabel yesButtonText;
	public UILabel noButtonText;


	protected virtual void OnPopupClosed()
	{
		if(PopupClosed != null)
		{
			PopupClosed(this, new EventArgs());
		}
	}
}
