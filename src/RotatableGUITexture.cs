/*
 * Draws a texture with immediate-mode GUI, placed by the transform's x and y as screen fractions
 * and rotated by angle about a pivot. UpdateSettings computes the rectangle and pivot in Start,
 * and again on every GUI pass in the editor so inspector edits show.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RotatableGUITexture : MonoBehaviour {
	
	public Texture2D texture;
	public Color color = Color.white;
	
	public float angle;	
	
	public Vector2 pivotOffsetFromCenter;	
	public Vector2 pixelOffset;
	public Vector2 pixelSize;	
	
	Vector2 pos;
	Vector2 size;
	
	Rect rect;
	Vector2 pivot;

	void Start() {
		if (texture){
		    UpdateSettings();
		}
	}
	
	void UpdateSettings() {
		// Determine the size
		if (pixelSize == Vector2.zero){
		    size = new Vector2(texture.width, texture.height);
		}
		else {		
			size = pixelSize;
		}
		
		// GUI y grows downward, so the transform's y is flipped. For example, y 0.25 on a 480-high
		// screen gives 360, and pixelOffset.y is then subtracted.
		pos = new Vector2(Screen.width * transform.position.x, Screen.height * (1-transform.position.y));
		pos.x += pixelOffset.x;
		pos.y -= pixelOffset.y;
		
		rect = new Rect(pos.x - size.x * 0.5f, pos.y - size.y * 0.5f, size.x, size.y);
		
		// pivoting is per "pixel center". This results in a better pivot mapping when rotating on uneven pixel sizes
	    pivot = new Vector2(rect.xMin + rect.width * 0.5f, rect.yMin + rect.height * 0.5f);
		pivot.x += pivotOffsetFromCenter.x;
		pivot.y -= pivotOffsetFromCenter.y;
	}
	
	void OnDrawGizmos() {
		OnGUI();
	}
	
	void OnGUI() {
		if (!texture)
			return;

		if (Application.isEditor){
			UpdateSettings();		
		}
		
		Matrix4x4 matrixBackup = GUI.matrix;	
		GUIUtility.RotateAroundPivot(angle, pivot);	
		
		GUI.depth = (int)(-100 * transform.position.z);
		
		GUI.color = color;	
		GUI.DrawTexture(rect, texture);
		
		GUI.matrix = matrixBackup;
	}
}
