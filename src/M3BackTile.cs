/*
 * Abstract background tile whose marked state is shown by the M3AnimTexture on the same object:
 * Mark plays it forward, UnMark plays it reversed, and the Fast variants jump straight to the end
 * or start frame. Awake hides the renderer and collider. Subclasses implement ProcessAllMarked
 * against a Match3 and may override Cleanup.
 */
using UnityEngine;

public abstract class M3BackTile : MonoBehaviour
{
	public enum BackTileType
	{
		NormalDarkBrown,

		DarkRed,
		Silver,
		DarkPurple,

		Heart,
		Star,
		Snowflake,

		X2,
		X3,

		PictureFlowers,
		PictureAnnie
	};
	
	public BackTileType type = BackTileType.NormalDarkBrown;
	public abstract void ProcessAllMarked(Match3 match3);

	public bool selected
	{
		get;
		set;
	}

	public bool IsAnimating
	{
		get
		{
			return GetComponent<M3AnimTexture>().IsPlaying;
		}
	}

	private void Awake()
	{
		renderer.enabled = false;
		collider.enabled = false;
	}

	public void Mark()
	{
		M3AnimTexture aniTex = GetComponent<M3AnimTexture>();
		aniTex.reverse = false;
		aniTex.Play();
	}

	public void MarkFast()
	{
		M3AnimTexture aniTex = GetComponent<M3AnimTexture>();
		// actualFrames is used as the final frame, so the tile shows as fully marked without
		// animating.
		aniTex.SetFrame(aniTex.actualFrames);
	}

	public void UnMark()
	{
		M3AnimTexture aniTex = GetComponent<M3AnimTexture>();
		aniTex.reverse = true;
		aniTex.Play();
	}

	public void UnMarkFast()
	{
		M3AnimTexture aniTex = GetComponent<M3AnimTexture>();
		aniTex.SetFrame(0);
	}

	public virtual void Cleanup()
	{
	}
}
