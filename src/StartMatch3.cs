using UnityEngine;

public class StartMatch3 : MonoBehaviour
{
	public Match3 match3;
	public float delay = 1;
	public bool hideWhenStarted = true;
	
	private float m_timeLeft;
	private bool m_started = false;
	
	void Start ()
	{
		// A delay of 0 or less starts the game on the first Update.
		m_timeLeft = delay;
	}
	
	void Update ()
	{
		if (m_started)
			return;
		
		m_timeLeft -= Time.deltaTime;
		if (m_timeLeft <= 0)
		{
			// the game runs on match3, so it goes on when this object is hidden
			m_started = true;
			match3.StartCoroutine(match3.StartNewGame(false));
			if (hideWhenStarted)
				gameObject.SetActiveRecursively(false);
		}
	}
}
