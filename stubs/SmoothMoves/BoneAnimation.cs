// Stand-in for SmoothMoves' BoneAnimation (bone-animated character mesh): keeps the mesh colour the game sets and its
// updateColors flag; draws nothing.
using UnityEngine;

namespace SmoothMoves
{
    public class BoneAnimation : MonoBehaviour
    {
        public bool updateColors;

        private Color _meshColor = new Color(1f, 1f, 1f, 1f);

        public void SetMeshColor(Color color)
        {
            _meshColor = color;
        }
    }
}
