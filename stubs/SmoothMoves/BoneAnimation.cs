// Stand-in for SmoothMoves' BoneAnimation (bone-animated character mesh): keeps its updateColors flag; draws nothing.
using UnityEngine;

namespace SmoothMoves
{
    public class BoneAnimation : MonoBehaviour
    {
        public bool updateColors;

        public void SetMeshColor(Color color)
        {
        }
    }
}
