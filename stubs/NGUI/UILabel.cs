// Stand-in for NGUI's UILabel: a text widget; the text and its gradient and overflow settings are kept as set.
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ResizeHeight }

    public string text = "";
    public Color gradientBottom = Color.white;
    public Overflow overflowMethod = Overflow.ShrinkContent;
}
