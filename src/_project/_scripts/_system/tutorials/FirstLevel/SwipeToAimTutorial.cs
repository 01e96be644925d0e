using UnityEngine;
using System.Collections.Generic;

// Raises the cannon to a higher layer and slides board objects forward so that the hand appears above them,
// then restores the layer where it was at the end of the animation sequence.
public class SwipeToAimTutorial : MonoBehaviour
{
    // z-coordinate for the animation - put everything with the HUD and above everything else,
    // except for the hand, which is further forward on a child of the tutorial parent
    private const float zOffset = -6f;

    public GameObject hand;
    
    private Transform _cannonOriginalParent;
    private Transform _cannonTransform;
    private float _cannonOriginalZ;

    private float _shooterOriginalTrailLimit;

    private Transform _handTransform;
    private Vector3 _handPosition;
    private Shooter _shooter;
    private List<Peg> _pegs;
        
    private void Start()
    {
        _handTransform = hand.transform;
        _shooter = Managers.objectRegistry.primaryShooter;

        MoveCannonLayer();

        // Short trail limit to match the time limit on the trail
        _shooterOriginalTrailLimit = _shooter.defaultTrailTimeLimit;
        _shooter.defaultTrailTimeLimit = 1.25f;

        MovePegs(zOffset);
    }
    #region Explicit Cannon, Pegs Layer Moving
    // Evoke the HUD height so that the hand appears between the pegs and cannon.  
    private void MoveCannonLayer()
    {
        // Move the transform to make sure the cannon is forward
        _cannonTransform = _shooter.cannonFrame.transform;
        _cannonOriginalParent = _cannonTransform.parent;
        _cannonOriginalZ = _cannonTransform.localPosition.z;

        // Assigning parent keeps the world position, so local x and y carry over and only depth
        // moves to this object's plane. RestoreCannonLayer likewise resets only local z.
        _cannonTransform.parent = transform;
        _cannonTransform.localPosition = new Vector3(_cannonTransform.localPosition.x, _cannonTransform.localPosition.y, 0f);

        // Evoke the "HUD" layer for the guide rect
        _shooter.GetComponent<GuideRenderer>().guideRectZCoordinate += zOffset;
    }

    private void RestoreCannonLayer()
    {
        _cannonTransform.parent = _cannonOriginalParent;
        _cannonTransform.localPosition = new Vector3(_cannonTransform.localPosition.x, _cannonTransform.localPosition.y, _cannonOriginalZ);

        // Unevoke the "HUD" layer for the guide rect
        _shooter.GetComponent<GuideRenderer>().guideRectZCoordinate -= zOffset;
    }

    // Moving the pegs is more complicated, for now, since the bricks need moving as well.
    private void MovePegs(float z)
    {
        _pegs = Managers.pegManager.redPegsAndBricks;
        int numPegs = _pegs.Count;

        for (int i = 0; i < numPegs; i++)
        {
            Transform pegTransform = _pegs[i].transform;
            Vector3 pegPos = pegTransform.position;
            pegPos.z += z;
            pegTransform.position = pegPos;
        }
    }
    #endregion

    /// <summary>
    /// The aim point is the hand's world position times boardScale, e.g. a hand at (1, 3) with
    /// boardScale 2 aims at (2, 6).
    /// </summary>
    private void Update()
    {
        // Instead of raising the cannon and swiping with the hand in the world, which would require calculate aiming offsets,
        // there's an explicit raise and a point that the cannon aims for with a plain Unity animation
        _shooter.AimAtWorldPoint(_handTransform.position * Managers.boardManager.boardScale);
    }

    // Clears the tutorial
    public void OnAdvance()
    {
        // _handPosition is set nowhere else, so this aims at the world origin.
        _handPosition.x = 0f;
        _shooter.AimAtWorldPoint(_handPosition);

        // Each step here undoes one step from Start, so call this once. MovePegs(6f) cancels
        // MovePegs(zOffset), so change both together.
        RestoreCannonLayer();
        _shooter.defaultTrailTimeLimit = _shooterOriginalTrailLimit;
        MovePegs(6f);
    }
}
