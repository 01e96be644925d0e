/*
 * Turns a bucket bumper into a physics circle with a vertical line below it, lights the blast back
 * on the side the ball hits, and briefly flashes its sprite. Init fetches the animator and builds
 * the shapes, so it must run before collisions or flashes; Update counts the flash down and
 * restores the normal frame.
 */
using UnityEngine;

public class BonusBucketBumper : MonoBehaviour {

    private tk2dSpriteAnimator _animator;
    /// <summary>
    /// Length in world units of the line shape that hangs below the circle centre.
    /// </summary>
    private const float BumperColumnHeight = 3;
    private const float DefaultFlashTime = .25f;
    public const float QuickFlashTime = 0.1f;
    private float _flashTimeRemaining = 0;
    private BonusBucketBack _leftBack;
    private BonusBucketBack _rightBack;
    Vector3 _physCirclePos = Vector3.zero;

    public void Init(BonusBucketBack leftBack, BonusBucketBack rightBack)
    {
        _animator = GetComponent<tk2dSpriteAnimator>();
        this._leftBack = leftBack;
        this._rightBack = rightBack;

        FeverManager feverManager = Managers.feverManager;
        PhysWorld world = Managers.physLibManager.GetWorld();

        // It's at this point we set up our collider for the bumper
        SphereCollider coll = GetComponent<SphereCollider>();

        PhysShapeCircle circle = world.CreateShape_Circle(false);
        circle.SetRadius(coll.radius);
        // World-space circle centre taken from the collider offset; it is also the top of the line
        // and the split point that OnCollision uses to choose left or right.
        Vector3 circlePos = coll.transform.position + coll.center;
        circle.SetPos(circlePos.x, circlePos.y);
        circle.SetRestitution(feverManager.feverBumperRestitution);
        circle.SetRolly(feverManager.feverBumperRolly);
        circle.SetUserData(this);

        PhysShapeLine line = world.CreateShape_Line(false);
        // The line runs straight down from the centre; for example, a centre at (2, 1) gives a
        // segment ending at (2, -2).
        line.Init(circlePos.x, circlePos.y, circlePos.x, circlePos.y - BumperColumnHeight);
        line.SetPos(circlePos.x, circlePos.y);
        line.SetRestitution(feverManager.feverBumperRestitution);
        line.SetRolly(feverManager.feverBumperRolly);
        _physCirclePos = circlePos;
    }


    public void OnCollision(PhysShape colliderShape)
    {
        float xPos = colliderShape.GetXPos();
        // A shape left of the centre lights the left back, and any other shape, including one
        // exactly at the centre, lights the right back; a bumper at the edge may have no back on
        // one side.
        BonusBucketBack back = xPos < _physCirclePos.x ? _leftBack : _rightBack;

        Managers.soundManager.PlayFeverHaloCollide(gameObject);
        if (back != null)
        {
            back.Activate();
        }

        SetFlashState(true, false);
    }
    
    public void SetFlashState(bool on, bool quick)
    {
        _flashTimeRemaining = 0;
        var frame = 0; // normal state
        if (on)
        {
            // A quick flash lasts 0.1 s and a normal one 0.25 s; turning the flash off clears the
            // timer and shows the normal frame at once.
            _flashTimeRemaining = quick ? QuickFlashTime : DefaultFlashTime;
            frame = 1; // lit state
        }
        _animator.SetFrame(frame);
    }

    private void Update()
    {
        if(_flashTimeRemaining > 0)
        {
            _flashTimeRemaining -= Time.deltaTime;
            if(_flashTimeRemaining <= 0)
            {
                _flashTimeRemaining = 0;
                _animator.SetFrame(0); // normal state
            }
        }
    }
}
