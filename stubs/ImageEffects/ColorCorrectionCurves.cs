// Stand-in for Unity Standard Assets' ColorCorrectionCurves image effect (on the camera): keeps the saturation the game
// sets (and, as a Behaviour, enabled); renders nothing.
using UnityEngine;

public class ColorCorrectionCurves : MonoBehaviour
{
    public float saturation = 1.0f;
}
