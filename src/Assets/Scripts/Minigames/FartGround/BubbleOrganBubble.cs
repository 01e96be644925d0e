/*
 * Moves a bubble in local space at the velocity given to Activate, and zero until then. It
 * destroys the bubble once a step would take x or y to 20 or more in magnitude.
 */
using UnityEngine;

public class BubbleOrganBubble : MonoBehaviour 
{
    const float MaxDimension = 20f;

    private Vector3 _velocity = Vector3.zero;

    public void Activate(Vector3 velocity)
    {
        _velocity = velocity;
    }

    void Update()
    {
        Vector3 movement = _velocity * Time.deltaTime;
        Vector3 potentialPosition = transform.localPosition + movement;
        if (System.Math.Abs(potentialPosition.x) < MaxDimension && System.Math.Abs(potentialPosition.y) < MaxDimension)
        {
            transform.localPosition = potentialPosition;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
