/*
 * A round bumper that builds a physics circle sized from its SphereCollider and reacts only to
 * balls. Each ball hit gives a scale pulse, a sound and a particle effect.
 */
using UnityEngine;


public class Bumper : PegglePhysicsComponent
{
    public GameObject effectPrefab;

    public float restitution = 1.2f;
    public float rolly = 1.0f;
    public float visualPulseStrength = 0.5f;
    public float visualPulseTime = 0.3f;

    /// <summary>
    /// The x scale recorded in Start. It is used as a uniform scale to reset the bumper after each
    /// pulse.
    /// </summary>
    private float _originalScale;
    
    
    
    public override PeggleSerializable.SerializableType serializableType
    {
        get { return PeggleSerializable.SerializableType.NotSerializable; }
    }

    protected void Start()
    {
        _originalScale = transform.localScale.x;
    }
    
    protected override void CreatePhysicsObject(PhysWorld world)
    {
        if (_physShape == null)
        {
            PhysShapeCircle shape = world.CreateShape_Circle(false);
            shape.SetUserData(this);
            // The radius is the collider's world x half-extent times the board scale. For example,
            // 0.5 at scale 2 gives 1.
            shape.SetRadius(GetRadius() * Managers.boardManager.boardScale);
            shape.SetRestitution(restitution);
            shape.SetRolly(rolly);
            shape.SetMass(1);
            shape.SetActive(false);
            SphereCollider collider = GetComponent<SphereCollider>();
            collider.enabled = false;
            _physShape = shape;
            shape.SetCollisionForceStrategy(new BumperCollisionForceStrategy());
        }
        else
        {
            world.AddShape(_physShape);
            // A shape that is re-added to the world is flagged as needing a physics refresh.
            _physicsDirty = true;
        }
        
        Vector3 pos = _transform.position;
        _physShape.SetPos(pos.x, pos.y);
    }
    
    protected float GetRadius()
    {
        SphereCollider collider = GetComponent<SphereCollider>();
        return collider.bounds.extents.x;
    }
    
    private void RemovePhysicsObject()
    {
        if (_physShape != null)
        {
            PhysWorld world = Managers.physLibManager.GetWorld();
            if (world != null)
            {
                world.RemoveShape(_physShape);
            }
            _physShape = null;
        }
        
        // Also removes this component from the manager's list of physics components, not just from
        // the world.
        if (Managers.physLibManager.physicsComponents.Contains(this))
            Managers.physLibManager.physicsComponents.Remove(this);
    }
    
    public override void OnCollision(PhysShape shape)
    {
        object userData = (shape != null) ? shape.GetUserData() : null;
        if (userData == null || !(userData is Ball)) return;
        
        // Pulse ourselves from our current ACTUAL scale in the editor -
        // this doesn't behave quite as we want, because the tween saves the scale,
        // which may not be the same even from the editor
        // but it's fine for our purposes.

        iTween.StopByName(gameObject, "bumper-" + gameObject.GetInstanceID());
        
        this.InvokeAsync(0.02f, () => {
            if (gameObject) // it's asynchronous, it could be.
            {
                iTween.PunchScale(gameObject, iTween.Hash("name", "bumper-" + gameObject.GetInstanceID(), "amount", new Vector3(visualPulseStrength, visualPulseStrength, visualPulseStrength), "time", visualPulseTime));
                // The scale is reset to the recorded original after the punch starts, so each
                // pulse begins from the rest size.
                _transform.localScale = Vector3.one * _originalScale;

                Managers.soundManager.OnBumperHit(gameObject);
            }
        });
        
        Managers.effectManager.PlayParticleEffect(effectPrefab, transform.position);
    }
}
