/*
 * An enemy that, each time the board reaches ReadyToShoot, picks a peg, jumps onto it through a
 * 0-to-1 iTween value, and goops it on landing. A ball hit or an area effect destroys it. Targets
 * are chosen in order: red pegs, then any peg, then any peg unfiltered. Pegs already claimed by
 * other baddies are skipped through the shared BaddieManager.targetPegs list. Update drives the
 * movement only on frames when the tween value changes. Serialize and Deserialize save and restore
 * the target peg ID and position, and deserialization suppresses the next selection once so the
 * restored target is kept.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Baddie : PegglePhysicsComponent {
    private const string IdleAnimation = "idle";
    private const string JumpAnimation = "jump";
    private const string LandAnimation = "land";
    /// <summary>
    /// A squared distance of 0.01 means the land animation triggers within about 0.1 units of the
    /// end point.
    /// </summary>
    private const float LandDistanceSquared = 0.010000001f;

    public float moveTime;
    public GameObject destroyEffectPrefab;
    public float resitution;
    public float rolly;

    private Vector3 _targetPosition = Vector3.zero;
    private Peg _targetPeg;
    /// <summary>
    /// -1 marks the radius as not yet computed. GetRadius fills it on first use.
    /// </summary>
    private float _radius = -1.0f;

    private float _moveTweenValue = 0.0f;
    private float _prevMoveTweenValue = 0.0f;

    /// <summary>
    /// Cleared by Deserialize so the first ReadyToShoot keeps the restored target instead of
    /// picking a new one. It is re-enabled on that state change.
    /// </summary>
    private bool _pegSelectionEnabled = true;
    
    private tk2dSpriteAnimator _animator;

    public float radius
    {
        get { return _radius; }
    }

    public override PeggleSerializable.SerializableType serializableType
    {
        get { return PeggleSerializable.SerializableType.Baddie; }
    }

    public override bool hasDependencies
    {
        get { return true; }
    }

    protected override void Awake() 
    {
        base.Awake();

        _animator = GetComponentInChildren<tk2dSpriteAnimator>();
        _animator.AnimationCompleted += OnAnimationCompleted;
    }

    void Start() 
    {
        Managers.boardManager.OnStateChanged += OnBoardStateChanged;
        Managers.pegManager.OnPegRemoved += OnPegRemoved;
    }

    protected override void OnDestroy() 
    {
        base.OnDestroy();

        Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
        Managers.pegManager.OnPegRemoved -= OnPegRemoved;
    }
    
    private void OnBoardStateChanged(BoardManager.State currentState) 
    {
        if (currentState == BoardManager.State.ReadyToShoot) {
            if (_pegSelectionEnabled) {
                SelectPegToArmor();
            } else {
                _pegSelectionEnabled = true;
            }
        }
    }
    
    private void OnPegRemoved(Peg peg)
    {
        // If the target peg disappears mid-move, its last position is kept so the baddie still
        // lands there. OnMoveTweenComplete then skips the goop because the peg is null.
        if (peg == _targetPeg) {
            _targetPosition = _targetPeg.transform.position;
            _targetPeg = null;
        }
    }

    private void SelectPegToArmor() 
    {
        //Try to pick a new red peg to armor
        List<Peg> possiblePegs = FilterSelectablePegs(Managers.pegManager.redPegsAndBricks);

        // The last fallback takes every peg, ignoring touchability and other baddies' claims.
        if (possiblePegs.Count <= 0) {
            //no good red targets, try any peg
            possiblePegs = FilterSelectablePegs(Managers.pegManager.allPegsAndBricks);

            if (possiblePegs.Count <= 0) {
                //really no good candidates left, get desperate
                possiblePegs = Managers.pegManager.allPegsAndBricks;
            }
        }

        // The integer Range excludes its upper bound, so a Count of 3 yields index 0, 1 or 2.
        int randomIndex = UnityEngine.Random.Range(0, possiblePegs.Count);
        SetTargetPeg(possiblePegs[randomIndex]);
    }

    private void SetTargetPeg(Peg targetPeg)
    {
        _targetPeg = targetPeg;
        // Registering the peg in the shared list stops other baddies choosing it in the same state
        // change. BaddieManager clears the list on leaving ReadyToShoot.
        Managers.baddieManager.targetPegs.Add(_targetPeg);
        DoMoveTween();
    }

    private List<Peg> FilterSelectablePegs(List<Peg> sourcePegs)
    {
        // Works on a copy so that the removals below leave the peg manager's lists untouched.
        List<Peg> possiblePegs = new List<Peg>(sourcePegs);

        //remove pegs that can't be touched
        possiblePegs.RemoveAll(delegate(Peg peg)
        { 
            return !peg.CanBeTouched();
        });

        //remove pegs that other baddies are targeting
        List<Peg> targetPegs = Managers.baddieManager.targetPegs;

        foreach(Peg targetPeg in targetPegs) {
            possiblePegs.Remove(targetPeg);
        }

        return possiblePegs;
    }

    private void DoMoveTween() 
    {
        // Resetting both values means Update does nothing until the tween reports its first value.
        _moveTweenValue = 0.0f;
        _prevMoveTweenValue = 0.0f;

        _animator.Play(JumpAnimation);
        
        Hashtable hash = new Hashtable();
        hash.Add("from", 0.0f);
        hash.Add("to", 1.0f);
        hash.Add("time", moveTime);
        hash.Add("onupdate", "OnMoveTweenUpdate");
        hash.Add("onupdatetarget", gameObject);
        hash.Add("oncomplete", "OnMoveTweenComplete");
        hash.Add("oncompletetarget", gameObject);
        iTween.ValueTo(gameObject, hash);
        
        Managers.soundManager.BaddieMoving(gameObject);
    }

    private void OnMoveTweenUpdate(float newValue) 
    {
        _moveTweenValue = newValue;
    }

    private void OnMoveTweenComplete()
    {
        if (_targetPeg != null) {
            _targetPeg.GoopPeg();
        }
        _moveTweenValue = 1.0f;
    }

    protected override void Update() 
    {
        // Runs only on frames when the tween value has changed. Once it settles at 1, the baddie
        // stops moving.
        if (_moveTweenValue != _prevMoveTweenValue) {
            if (_targetPeg != null) {
                _targetPosition = _targetPeg.transform.position; // Pin to peg while tweening
            }

            // The lerp starts from the current position each frame, so every step covers a
            // fraction of the remaining distance, e.g. at t 0.5 half of what is left. It reaches
            // the end exactly at t 1.
            Vector3 startPosition = transform.position;
            Vector3 endPosition = _targetPosition;
            // Sits on top of the peg, raised by its own radius.
            endPosition.y += GetRadius();
            endPosition.z = startPosition.z; // Prevent z-fighting
            Vector3 newPosition = Vector3.Lerp(startPosition, endPosition, _moveTweenValue);
            transform.position = newPosition;

            // Jump landing animation is played when the baddie lands
            float previousDistance = VectorUtils.Get2DDistanceSquared(startPosition, endPosition);
            float currentDistance = VectorUtils.Get2DDistanceSquared(newPosition, endPosition);

            // Detects the frame that crosses into the landing range, so the land animation plays
            // once per jump.
            if (previousDistance >= LandDistanceSquared && currentDistance < LandDistanceSquared) {
                _animator.Play(LandAnimation);
            }

            if (_physShape != null) {
                // The physics circle jumps straight to the destination rather than following the
                // interpolated sprite.
                _physShape.SetPos(endPosition.x, endPosition.y);
            }

            _prevMoveTweenValue = _moveTweenValue;
        }

        base.Update();
    }

    protected override void CreatePhysicsObject(PhysWorld world)
    {
        if (_physShape == null) {
            PhysShapeCircle shapeCircle = world.CreateShape_Circle(false);
            shapeCircle.SetUserData(this);
            shapeCircle.SetRadius(GetRadius());
            shapeCircle.SetRestitution(resitution);
            shapeCircle.SetRolly(rolly);

            _physShape = shapeCircle;
        } else {
            world.AddShape(_physShape);
        }

        Vector3 position = _transform.position;
        _physShape.SetPos(position.x, position.y);
    }

    public override void OnAreaEffect()
    {
        // Routes through the collision path with a null shape. OnCollision does not use its
        // argument.
        OnCollision(null);
    }

    public override void OnCollision(PhysShape shape) 
    {
        Managers.effectManager.PlayParticleEffect(destroyEffectPrefab, transform.position);

        // The shape is removed from the physics world and released before the object is destroyed.
        Managers.physLibManager.GetWorld().RemoveShape(_physShape);
        _physShape = null;

        Managers.boardManager.PreventCoinFlip();

        Destroy(gameObject);
    }

    private float GetRadius()
    {
        if (_radius < 0.0f) {
            // Board-space radius: the collider radius times the board scale, computed once.
            _radius = GetComponent<SphereCollider>().radius * Managers.boardManager.boardScale;
        }

        return _radius;
    }

    private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // Only the jump and land clips return to idle. Idle itself is not chained.
        if (clip.name == JumpAnimation || clip.name == LandAnimation) {
            _animator.Play(IdleAnimation);
        }
    }

    // Serialization
    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);

        // Serialize targeted peg
        if (_targetPeg != null) {
            writer.Write(_targetPeg.serializableID);
        } else {
            // -1 means no target. Deserialize treats any negative ID this way.
            writer.Write(-1);
        }

        // Serialize current move target
        writer.Write(_targetPosition);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        // Deserialize targeted peg
        int targetPegID = reader.ReadInt32();

        if (targetPegID >= 0) {
            PeggleSerializable targetSerializable = Managers.serializationManager.GetSerializableByID(targetPegID);
            Peg targetPeg = targetSerializable as Peg;

            // If the ID does not resolve to a Peg, no target is set and only the position is
            // restored.
            if (targetPeg != null) {
                SetTargetPeg(targetPeg);
            }
        }

        // Deserialize current move target (in case the target peg destinates while the target is re-selected on shot start)
        _targetPosition = reader.ReadVector3();
        _pegSelectionEnabled = false;
    }
}
