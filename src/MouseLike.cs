/*
 * Turns mouse clicks and single touches on this object's collider into down, move and up calls on
 * every MouseLikeObject component of the same object. Mouse input arrives through OnMouseDown and
 * OnMouseUp. A touch is claimed in Update by raycasting each newly begun touch against the
 * collider, then tracked by finger id until it ends or vanishes. Only one press is tracked at a
 * time. While a PausedArgs pause is on, Update sends nothing and new mouse presses are ignored.
 */
using UnityEngine;

public class MouseLike : MonoBehaviour
{
	private bool m_hasTouch = false;
	/// <summary>
	/// This is meaningful only while m_hasTouch is true.
	/// </summary>
	private int m_touchId;
	
	private bool m_mouseDown = false;
	
	private Vector2 m_lastScreenLocation;
	private float m_lastMoveTime;
	
	private bool m_isPaused;
	
	public Camera mouseCamera;
	public bool alwaysMove = false;         // some objects will want to know about a move, even if it's in the same spot - ex: the blizzard effect timer
	public bool shouldPause = true;
	public bool allowZeroTime = false;
	
	void Start()
	{
		// Both the subscription and its removal in OnDestroy depend on shouldPause.
		if (shouldPause)
			PausedArgs.Paused += Paused;
	}
	
	void OnDestroy()
	{
		if (shouldPause)
			PausedArgs.Paused -= Paused;
	}
	
	void Update()
	{
		if (m_isPaused)
			return;
		
		// A held mouse button sends a move every frame, and SendMove filters out ones that did not
		// change.
		if (m_mouseDown)
		{
			SendMove(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
		}
		else if (m_hasTouch)
		{
			bool haveTouch = false;

			for (int loop = 0; (!haveTouch && (loop < Input.touchCount)); loop++)
			{
				Touch tdata = Input.GetTouch(loop);
				if (tdata.fingerId == m_touchId)
				{
					haveTouch = true;
					
					if ((tdata.phase == TouchPhase.Ended) || (tdata.phase == TouchPhase.Canceled))
					{
						m_hasTouch = false;
						SendUp(tdata.position);
					}
					else
						SendMove(tdata.position);
				}
			}

			// If the tracked finger no longer appears among the current touches, the press is
			// ended at the last position sent.
			if (!haveTouch)
			{
				Debug.Log("Lost touch input for " + m_touchId);
				m_hasTouch = false;
				SendUp(m_lastScreenLocation);
			}
		}
		else if ((null != mouseCamera) && collider.enabled)
		{
			// The first begun touch whose nearest raycast hit is this collider claims the press. A
			// collider in front blocks it.
			for (int loop = 0; (!m_hasTouch && (loop < Input.touchCount)); loop++)
			{
				Touch tdata = Input.GetTouch(loop);
				if (tdata.phase == TouchPhase.Began)
				{
					RaycastHit hit;
					if (Physics.Raycast(mouseCamera.ScreenPointToRay(new Vector3(tdata.position.x, tdata.position.y)), out hit))
					{
						if (hit.collider == collider)
						{
							m_hasTouch = true;
							m_touchId = tdata.fingerId;
							SendDown(tdata.position);
						}
					}
				}
			}
		}
	}
	
	void OnMouseDown()
	{
		// A mouse press is ignored while a touch is tracked, a press is already held, or input is
		// paused.
		if (m_hasTouch || m_mouseDown || m_isPaused)
			return;
		
		m_mouseDown = true;
		SendDown(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
	}
	
	void OnMouseUp()
	{
		// Release is not blocked by a pause, so a press begun earlier is still ended.
		if (m_mouseDown)
		{
			m_mouseDown = false;
			SendUp(new Vector2(Input.mousePosition.x, Input.mousePosition.y));
		}
	}
	
	
	void SendDown(Vector2 screenLocation)
	{
		m_lastScreenLocation = screenLocation;
		m_lastMoveTime = Time.time;
		
		// Receivers are found by scanning the components on each call.
		MonoBehaviour[] comps = gameObject.GetComponents<MonoBehaviour>();
		foreach (MonoBehaviour mb in comps)
		{
			MouseLikeObject mlo = mb as MouseLikeObject;
			if (null != mlo)
				mlo.MouseLikeDown(screenLocation, mouseCamera);
		}
	}

	void SendMove(Vector2 screenLocation)
	{
		// Positions are compared in whole pixels. For example, moving from x 10.2 to 10.8
		// truncates to 10 both times and sends nothing unless alwaysMove is set. m_lastMoveTime
		// also stays put, so elapsed time spans the skipped frames.
		if (alwaysMove ||
			(((int)screenLocation.x != (int)m_lastScreenLocation.x) ||
		    ((int)screenLocation.y != (int)m_lastScreenLocation.y)))
		{
			m_lastScreenLocation = screenLocation;
			float elapsedTime = Time.time - m_lastMoveTime;
			m_lastMoveTime = Time.time;
			
			// Unless allowZeroTime is set, elapsed time is capped at the last frame's time. For
			// example, a pointer held still for 0.5 s that then moves at 60 fps reports about
			// 0.017 s instead of 0.5.
			if (!allowZeroTime && (Time.deltaTime < elapsedTime))
				elapsedTime = Time.deltaTime;
			
			MonoBehaviour[] comps = gameObject.GetComponents<MonoBehaviour>();
			foreach (MonoBehaviour mb in comps)
			{
				MouseLikeObject mlo = mb as MouseLikeObject;
				if (null != mlo)
					mlo.MouseLikeMove(screenLocation, mouseCamera, elapsedTime);
			}
		}
	}

	void SendUp(Vector2 screenLocation)
	{
		MonoBehaviour[] comps = gameObject.GetComponents<MonoBehaviour>();
		foreach (MonoBehaviour mb in comps)
		{
			MouseLikeObject mlo = mb as MouseLikeObject;
			if (null != mlo)
				mlo.MouseLikeUp(screenLocation, mouseCamera);
		}
	}
	
	void Paused(object sender, System.EventArgs e)
	{
		// Only PausedArgs updates the flag; other event args are ignored.
		PausedArgs pa = e as PausedArgs;
		if (null != pa)
			m_isPaused = pa.paused;
	}
}
