/*
 * A bumper-like board piece that, when a ball hits it, toggles a set of physics objects and
 * switches between two images. Start collects the targets: a listed object's own physics
 * component, or every non-null peg on a listed peg path. Pegs removed from the board are dropped
 * from that set through the peg manager's event. After a hit, further hits are ignored for
 * minimumTimeBetweenToggles seconds. The displayed state is saved and restored along with the base
 * serialized state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ToggleButton : PegglePhysicsComponent
{
    public GameObject stateImageDefault;
    public GameObject stateImageAlternate;
    public GameObject[] toggledObjects;
    public GameObject effectPrefab;
    public float restitution = 1.2f;
    public float rolly = 1;
    public float minimumTimeBetweenToggles = 1f;

    private List<PegglePhysicsComponent> _toggleables;
    private bool _collisionsAllowed = true;
    /// <summary>
    /// True shows the default image and false shows the alternate one.
    /// </summary>
    private bool _toggleState = true;

    void Start()
    {
        int count = toggledObjects.Length;
        _toggleables = new List<PegglePhysicsComponent>();
        for (int i = 0; i < count; ++i)
        {
            // An object that has its own physics component is toggled directly; a peg path is
            // expanded into its pegs.
            PegglePhysicsComponent component = toggledObjects[i].GetComponent<PegglePhysicsComponent>();
            if (component != null)
            {
                _toggleables.Add(component);
            }
            else
            {
                PegPath path = toggledObjects[i].GetComponent<PegPath>();
                if (path != null)
                {
                    List<GameObject> pegs = path.pegs;
                    for (int j = 0, pathCount = pegs.Count; j < pathCount; ++j)
                    {
                        if (pegs[j] != null)
                            _toggleables.Add(pegs[j].GetComponent<PegglePhysicsComponent>());
                    }
                }
                else
                {
                    PDebug.LogError("An object in ToggleButton.toggleObjects is neither a physics object nor a peg path, it should be removed");
                }
            }
        }
        UpdateToggleImageState();
        Managers.pegManager.OnPegRemoved += OnPegRemoved;
    }

    public override PeggleSerializable.SerializableType serializableType { get { return PeggleSerializable.SerializableType.ToggleButton; } }

    // Creates and adds a circle shape to the given physWorld
    protected override void CreatePhysicsObject(PhysWorld world)
    {
        // The circle is built once, starts inactive, and has the Unity SphereCollider disabled so
        // only the physics-world shape remains. Later calls add the same shape again and mark the
        // physics as dirty.
        if (_physShape == null)
        {
            PhysShapeCircle circle = world.CreateShape_Circle(false);
            circle.SetUserData(this);
            // The radius comes from the collider bounds, which already include the transform
            // scale, and is then multiplied by the board scale.
            circle.SetRadius(GetRadius() * Managers.boardManager.boardScale);
            circle.SetRestitution(restitution);
            circle.SetRolly(rolly);
            circle.SetMass(1);
            circle.SetActive(false);
            SphereCollider collider = GetComponent<SphereCollider>();
            collider.enabled = false;
            _physShape = circle;
            circle.SetCollisionForceStrategy(new BumperCollisionForceStrategy());
        }
        else
        {
            world.AddShape(_physShape);
            _physicsDirty = true;
        }

        Vector3 pos = _transform.position;

        // set the shape position (with the unity-physicslib coordinate change)
        _physShape.SetPos(pos.x, pos.y);
    }

    protected float GetRadius()
    {
        // the scale is baked into the bounds, so this will factor in scaling
        SphereCollider collider = GetComponent<SphereCollider>();
        return collider.bounds.extents.x;
    }

    public override void OnCollision(PhysShape shape)
    {
        // A null shape, or a shape whose user data is not a Ball, is ignored.
        Ball ball = (shape != null) ? shape.GetUserData() as Ball : null;
        if (!_collisionsAllowed || ball == null)
            return;

        // The lockout starts before toggling, so repeated contacts inside the window do nothing.
        StartCoroutine(DisableCollisionsCoroutine());

        Managers.boardManager.PreventCoinFlip();
        ball.BallAffectedBoard();

        RegisterHit();
    }

    /// <summary>
    /// Public, so a toggle can also be triggered without a collision. Every target is toggled in
    /// the current world before the image state flips and the effect plays.
    /// </summary>
    public void RegisterHit()
    {
        int l = _toggleables.Count;
        PhysWorld world = Managers.physLibManager.GetWorld();
        for (int i = 0; i < l; ++i)
        {
            _toggleables[i].Toggle(world);
        }

        _toggleState = !_toggleState;
        UpdateToggleImageState();
        Managers.effectManager.PlayParticleEffect(effectPrefab, transform.position);
    }

    private IEnumerator DisableCollisionsCoroutine()
    {
        _collisionsAllowed = false;
        yield return new WaitForSeconds(minimumTimeBetweenToggles);
        _collisionsAllowed = true;
    }

    private void UpdateToggleImageState()
    {
        stateImageDefault.SetActive(_toggleState);
        stateImageAlternate.SetActive(!_toggleState);
    }

    private void OnPegRemoved(Peg peg)
    {
        // Does nothing if the removed peg was not a target.
        _toggleables.Remove(peg.GetComponent<PegglePhysicsComponent>());
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write(_toggleState);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        // Restoring the state only updates the images; the targets are not toggled again.
        _toggleState = reader.ReadBoolean();
        UpdateToggleImageState();
    }
}
