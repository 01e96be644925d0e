// Stand-in for NGUI's UIGrid: when repositionNow is set, the next Update lays out its active children in cells, one
// row (Horizontal) or one column (Vertical), in hierarchy order.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool repositionNow;

    private void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }

    public void Reposition()
    {
        int index = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            float x = arrangement == Arrangement.Horizontal ? index * cellWidth : 0f;
            float y = arrangement == Arrangement.Vertical ? -index * cellHeight : 0f;
            child.localPosition = new Vector3(x, y, child.localPosition.z);
            index++;
        }
    }
}
