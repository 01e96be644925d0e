/*
 * Catches a ball that touches this cannon, hides it at the fire point, and after an optional swell
 * delay relaunches it along the cannon's up direction with smoke, a shrink tween and a recoil
 * punch. OnCollision starts DoCannonCoroutine, which owns the ball's physics flags while it is
 * held and restores them on firing. The _hasBall flag lets only one ball be handled at a time and
 * stays set until the punch time has passed.
 */
using System.Collections;
using UnityEngine;

public class AutoCannon : PegglePhysicsComponent {
    /// <summary>
    /// Seconds a caught ball is held. The swell and shrink tweens each last half of this. At zero
    /// or below, the swell and wait are skipped and the ball fires in the same frame it was caught.
    /// </summary>
    public float delayTime;
    /// <summary>
    /// Multiplier on the sprite's starting x scale, e.g. 1.0 * 1.2 swells the sprite to 1.2 on both
    /// x and y.
    /// </summary>
    public float swellScale;
    public float firePunchAmount;
    public float firePunchTime;
    public float ballVelocity;
    public Transform firePoint;
    public GameObject spriteObject;
    /// <summary>
    /// When set, Update resets the rotation every frame, which also fixes the firing direction
    /// because the launch velocity is taken from _transform.up.
    /// </summary>
    public bool lockRotation;

    private float _radius;
    private bool _hasBall = false;

    // Swell tween related data
    private float _swellSpriteScaleTarget;
    private float _initialSpriteScale;

    // initial rotation to lock too
    private Quaternion _initialRotation = Quaternion.identity;

    public override PeggleSerializable.SerializableType serializableType
    {
        get { return PeggleSerializable.SerializableType.AutoCannon; }
    }

    protected override void Awake() 
    {
        base.Awake();

        SphereCollider collider = GetComponent<SphereCollider>();
        _radius = collider.radius;

        Transform spriteTransform = spriteObject.transform;
        // Only the x scale is read, and both axes are tweened to values derived from it.
        _initialSpriteScale = spriteTransform.localScale.x;
        _swellSpriteScaleTarget = _initialSpriteScale * swellScale;

        _initialRotation = _transform.rotation;
    }


    protected override void CreatePhysicsObject(PhysWorld world) 
    {
        // The circle shape is created once and reused. Later calls only re-add it to the world, so
        // its user data and radius carry over.
        if (_physShape == null) {
            PhysShapeCircle shapeCircle = world.CreateShape_Circle(false);
            shapeCircle.SetUserData(this);
            shapeCircle.SetRadius(_radius);
            _physShape = shapeCircle;
        } else {
            world.AddShape(_physShape);
        }

        _physShape.SetPos(UnityToSexyVec(_transform.position));
    }

    public override void OnCollision(PhysShape shape) 
    {
        // While a ball is held, further touches start no coroutine.
        if (shape != null && !_hasBall) {
            Ball potentialBall = shape.GetUserData() as Ball;
            if (potentialBall != null) {

                StartCoroutine(DoCannonCoroutine(potentialBall));
            }
        }
    }

    private IEnumerator DoCannonCoroutine(Ball ball)
    {
        _hasBall = true;

        //Cache cannon data for ball
        PhysShape shape = ball.GetPhysShape();
        Vector3 firePosition = firePoint.position;
        shape.SetPos(firePosition.x, firePosition.y);
        shape.SetVelocity(0.0f, 0.0f);
        // The ball's own flag values are saved so that firing restores exactly what it had, rather
        // than forcing them on.
        bool wasActive = shape.mActive;
        bool wasCollidable = shape.mCollidable;
        bool wasMoving = shape.mMoving;

        //Disable collisions on the ball
        shape.mActive = false;
        shape.mCollidable = false;
        shape.mMoving = false;

        //Hide the ball
        ball.gameObject.SetActive(false);

        if (delayTime > 0.0f) {
            DoSwellTween();

            yield return new WaitForSeconds(delayTime);
        }
        
        //Show the ball
        ball.gameObject.SetActive(true);

        //Fire
        Vector3 velocity = _transform.up * ballVelocity;
        shape.SetVelocity(velocity.x, velocity.y);
        shape.mActive = wasActive;
        shape.mCollidable = wasCollidable;
        shape.mMoving = wasMoving;

        Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.CannonSmoke, firePosition);

        DoShrinkTween();
        DoFirePunch();

        //Wait on punch before allowing another ball
        yield return new WaitForSeconds(firePunchTime);
        _hasBall = false;
    }

    private void DoSwellTween()
    {
        Hashtable hash = new Hashtable();
        hash.Add("x", _swellSpriteScaleTarget);
        hash.Add("y", _swellSpriteScaleTarget);
        hash.Add("time", delayTime * 0.5f);

        iTween.ScaleTo(spriteObject, hash);
    }

    private void DoShrinkTween()
    {
        Hashtable hash = new Hashtable();
        hash.Add("x", _initialSpriteScale);
        hash.Add("y", _initialSpriteScale);
        hash.Add("time", delayTime * 0.5f);

        iTween.ScaleTo(spriteObject, hash);
    }
    
    private void DoFirePunch()
    {
        Hashtable hash = new Hashtable();
        // A negative y punch kicks the sprite back, opposite the firing direction, for
        // firePunchTime seconds.
        hash.Add("y", -firePunchAmount);
        hash.Add("time", firePunchTime);

        iTween.PunchPosition(spriteObject, hash);
    }

    protected override void Update() 
    {
        base.Update();
        
        if (lockRotation) {
            _transform.rotation = _initialRotation;
        }
    }
}
