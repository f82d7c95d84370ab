/*
 * Drop-down dialog that adds a story-info root and requirement labels.
 */
using UnityEngine;

public class InGameDropDownPopup : DropDownDialog
{
	public GameObject rootStoryInfo;
	public UILabel[] requirements;
}
