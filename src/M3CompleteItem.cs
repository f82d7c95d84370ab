using UnityEngine;

public class M3CompleteItem : MonoBehaviour, MouseLikeObject
{
	public M3Customer customer;

	#region MouseLikeObject properties
	
	public bool IsDragging
	{
		get { return m_isDragging; }
	}
	
	#endregion

	// Private members below this comment

	// base position and offset from which we will return to when we drag the item
	private Vector3 m_basePosition;
	private Vector3 m_baseOffset;

	// NGUI drag and drop related members
	private bool m_isDragging = false;
	private Vector3 m_dragOffset;

	#region MouseLikeObject functions
	
	/// <summary>
	/// Saves the world position for the drop test and the local position to snap back to.
	/// </summary>
	public void MouseLikeDown(Vector2 screenLocation, Camera mouseCamera)
	{
		m_isDragging = true;
	
		m_basePosition = transform.position;
		m_baseOffset = transform.localPosition;

		// ngui-esque code from UIDragObject
		Ray dragRay = mouseCamera.ScreenPointToRay(new Vector3(screenLocation.x, screenLocation.y));
		// Keeps the pointer's grab point fixed relative to the item, so it does not jump to the
		// cursor.
		m_dragOffset = (m_basePosition - dragRay.origin);
	}

	public void MouseLikeMove(Vector2 screenLocation, Camera mouseCamera, float moveTime)
	{
		// ngui-esque code from UIDragObject
		Ray dragRay = mouseCamera.ScreenPointToRay(new Vector3(screenLocation.x, screenLocation.y));
		Vector3 newPosition = dragRay.origin + m_dragOffset;

		// Depth stays at its starting value, so only x and y follow the pointer.
		newPosition.z = m_basePosition.z;
		transform.position = newPosition;
	}

	public void MouseLikeUp(Vector2 screenLocation, Camera mouseCamera)
	{
		float deltaXExtents = 10.0f * transform.lossyScale.x;
		float deltaYExtents = 10.0f * transform.lossyScale.z;
		// This must be read before the snap back below, or the delta would always be zero.
		Vector3 deltaPos = transform.position - m_basePosition;

		m_isDragging = false;
		transform.localPosition = m_baseOffset;

		// Delivery needs an upward drag of at least 10 scaled units and a sideways drift within
		// plus or minus 10. At a scale of 0.5 this means 5 units up and at most 5 sideways.
		bool yCriteria = (deltaPos.y >= deltaYExtents);
		bool xCriteria = (-deltaXExtents <= deltaPos.x && deltaPos.x <= deltaXExtents);

		if (yCriteria && xCriteria)
		{
			customer.DeliverItem();
		}
	}
	
	#endregion
}
