// Stands in for NGUI's UIDragObject: dragging moves the target by the drag (times scale), and
// after release the last move glides on and dies out. ForceRefresh drops that glide, for when
// the code has placed the target itself.
using UnityEngine;

public class UIDragObject : MonoBehaviour
{
    public Transform target;
    public Vector3 scale = new Vector3(1f, 1f, 0f);

    bool mPressed;
    Vector3 mMomentum = Vector3.zero;

    void OnPress(bool isPressed)
    {
        mPressed = isPressed;
        if (isPressed)
        {
            mMomentum = Vector3.zero;
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (!enabled || target == null)
        {
            return;
        }
        Vector3 move = new Vector3(delta.x * scale.x, delta.y * scale.y, 0f);
        target.localPosition = target.localPosition + move;
        mMomentum = move;
    }

    void Update()
    {
        if (mPressed || target == null || mMomentum.magnitude < 0.01f)
        {
            return;
        }
        target.localPosition = target.localPosition + mMomentum;
        mMomentum = mMomentum * Mathf.Clamp01(1f - 10f * Time.deltaTime);
    }

    public void ForceRefresh()
    {
        mPressed = false;
        mMomentum = Vector3.zero;
    }
}
