// Stands in for NGUI's SpringPosition: while enabled it pulls the local position towards
// target, faster with more strength, and disables itself once there.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    void Update()
    {
        Vector3 pos = transform.localPosition;
        Vector3 gap = target - pos;
        if (gap.magnitude < 0.01f)
        {
            transform.localPosition = target;
            enabled = false;
            return;
        }
        transform.localPosition = pos + gap * Mathf.Clamp01(strength * Time.deltaTime);
    }
}
