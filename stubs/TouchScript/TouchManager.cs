// Stand-in for TouchScript's TouchManager: the component the game looks up on its Managers object. Touch input itself
// reaches the gestures through GestureInput (fed by the host's touches via Input.touches).
using UnityEngine;

namespace TouchScript
{
    public class TouchManager : MonoBehaviour
    {
    }
}
