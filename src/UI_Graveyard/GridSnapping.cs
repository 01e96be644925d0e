using UnityEngine;

//this is just a prototype, use GridPosition now.
[ExecuteInEditMode]
public class GridSnapping : MonoBehaviour
{
    private bool _applySnapping;
    private Vector3 _prevPosition = Vector3.zero;

    private void Update()
    {
        // ExecuteInEditMode makes Update run in the editor too, where isPlaying is false.
        if (Application.isPlaying == false)
        {
        }
    }
}
