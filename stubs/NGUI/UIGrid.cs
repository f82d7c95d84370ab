// Stands in for NGUI's UIGrid: Reposition lays the active children out in rows of cells,
// left to right, maxPerLine to a row (0: one row), skipping inactive ones.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    public void Reposition()
    {
        int x = 0;
        int y = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.active)
            {
                continue;
            }
            child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, child.localPosition.z);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
    }
}
