/*
 * A straight physics line between the child transforms "p0" and "p1", with an optional sprite
 * whose transparency shows whether collisions are on. The line is serialized only when
 * serializeAsBlocker is set. Its saved data is the sprite id, both endpoints, the "border_left"
 * transform and the collision flag. Creating the physics object and toggling both refresh the
 * indicator sprite.
 */
using UnityEngine;
using System.IO;

public class LinePhysics : PegglePhysicsComponent {
	public float restitution = 0.0f;
	public float rolly = 0.0f;
	public float alphaWhenCollisionsOff = 0.4f;
	public GameObject toggleIndicatorImage;
	public bool serializeAsBlocker = false;
	public bool isWall = false;

	override public PeggleSerializable.SerializableType serializableType { get { return serializeAsBlocker ? PeggleSerializable.SerializableType.NonCollideLine : PeggleSerializable.SerializableType.NotSerializable; } }

	private Transform _transformP0;
	private Transform _transformP1;
	private Transform _borderLeft;
	private tk2dSprite _toggleSprite;

	/// <summary>
	/// _toggleSprite is set here in Start rather than in Awake, so visual updates before Start do
	/// nothing.
	/// </summary>
	void Start () {
		if (toggleIndicatorImage != null) {
			_toggleSprite = toggleIndicatorImage.GetComponent<tk2dSprite>();
		}
	}
	
	override protected void Awake () {
		base.Awake ();
		_transformP0 = _transform.Find("p0");
		_transformP1 = _transform.Find("p1");
		_borderLeft = _transform.Find("border_left");
	}

	/// <summary>
	/// The fields are written in the order sprite id, p0, p1, border scale, border position,
	/// collision flag. Deserialize reads them in the same order.
	/// </summary>
	override public void Serialize (BinaryWriter writer) {
		base.Serialize (writer);
		// SpriteID is used to persist which metamap line art we use (thick or thin)
		tk2dSprite sprite = GetComponentInChildren<tk2dSprite>();
		writer.Write(sprite.spriteId);
		writer.Write(_transformP0.localPosition);
		writer.Write(_transformP1.localPosition);
		writer.Write (_borderLeft.localScale);
		writer.Write(_borderLeft.localPosition);
		writer.Write(_collisionsEnabled);
	}
	
	override protected void Deserialize (BinaryReader reader) {
		base.Deserialize(reader);
		tk2dSprite sprite = GetComponentInChildren<tk2dSprite>();
		sprite.spriteId = reader.ReadInt32();
		_transformP0.localPosition = reader.ReadVector3();
		_transformP1.localPosition = reader.ReadVector3();
		_borderLeft.localScale = reader.ReadVector3();
		_borderLeft.localPosition = reader.ReadVector3();
		_collisionsEnabled = reader.ReadBoolean();
	}

	override protected void CreatePhysicsObject (PhysWorld world) {
		if (_physShape == null || _physicsDirty) {
			// A line shape is created and configured only once. Later rebuilds reuse it and add it
			// to the world only if collisions are enabled.
			PhysShapeLine line = _physShape as PhysShapeLine;
			if (line == null) {
				line = world.CreateShape_Line(false);
				line.SetUserData(this);
				line.SetRestitution(restitution);
				line.SetRolly(rolly);
				_physShape = line;
			} else {
				AddShapeIfCollisionsEnabled(world);
			}
			Vector3 posA = _transformP0.position;
			Vector3 posB = _transformP1.position;
			// Endpoints are taken in world space, so moving, rotating or scaling the parent moves
			// the line too.
			line.Init(posA.x, posA.y, posB.x, posB.y);
		} else {
			AddShapeIfCollisionsEnabled(world);
		}
		UpdateToggleVisualState();
	}
	
	override public void Toggle (PhysWorld world) {
		base.Toggle(world);
		UpdateToggleVisualState();
	}
	
	private void UpdateToggleVisualState () {
		if (_toggleSprite) {
			Color col = _toggleSprite.color;
			// The sprite is fully opaque while collisions are on and uses alphaWhenCollisionsOff
			// otherwise.
			col.a = _collisionsEnabled ? 1.0f : alphaWhenCollisionsOff;
			_toggleSprite.color = col;
		}
	}
}
