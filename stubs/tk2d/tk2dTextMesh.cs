// Stand-in for 2D Toolkit's tk2dTextMesh: a text object. Nothing is drawn; the text, colours and settings are kept as
// set, so what the screen would show is the text.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
    public Color color2 = Color.white;
    public bool useGradient;
    public int maxChars = 16;

    // 2D Toolkit rebuilds the text mesh here; with nothing drawn, the state above is already current.
    public void Commit()
    {
    }
}
