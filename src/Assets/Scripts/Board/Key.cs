/*
 * A key piece on the board that, when struck, removes a set of other board objects along with
 * itself. Awake reduces the inspector's unlockObjects to the serializable objects inside them.
 * Serialize stores those objects as serializable IDs, and Deserialize turns the IDs back into
 * objects through the serialization manager. CreatePhysicsObject builds a closed polygon from the
 * box collider. OnCollision plays an effect at each unlocked object, destroys them, then destroys
 * the key and calls PreventCoinFlip on the board manager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class Key : PegglePhysicsComponent {
	public float restitution = 0.0f;
	public float rolly = 0.0f;
	public GameObject unlockEffectPrefab;
	public GameObject[] unlockObjects;
	
	override public PeggleSerializable.SerializableType serializableType { get { return PeggleSerializable.SerializableType.Key; } }
	override public bool hasDependencies { get { return true; } }
	
	private BoxCollider _boxCollider;
	private tk2dSprite _sprite;
	
	// Convert the unlockObjects, containing serializable objects and non-serializable additional display info, into only the serializable objects:
	List<GameObject> _actualUnlockObjects;
	
	override protected void Awake () {
		base.Awake ();
		int numObjects = unlockObjects.Length;
		_actualUnlockObjects = new List<GameObject>();
		for (int i = 0; i < numObjects; i++) {
			GameObject go = unlockObjects[i];
			// GetComponentsInChildren also returns components on go itself, so a serializable root
			// and each serializable child all add entries. For example, a root holding two
			// serializable children yields two entries.
			PeggleSerializable[] serializables = go.GetComponentsInChildren<PeggleSerializable>();
			int serializableCount = serializables.Length;
			int serializablesFound = 0;
			for (int j = 0; j < serializableCount; j++) {
				PeggleSerializable serializable = serializables[j];
				if (serializable.serializableType != PeggleSerializable.SerializableType.NotSerializable) {
					_actualUnlockObjects.Add(serializable.gameObject);
					serializablesFound++;
				}
			}
			// The error is only logged and the loop goes on, so that entry adds nothing to the
			// list.
			if (serializablesFound == 0) {
				PDebug.LogError("Keys may only unlock serializable objects! Could not find PeggleSerializable component in " + go.name + " or its children.");
			}
		}
		_boxCollider = GetComponent<BoxCollider>();
		_sprite = GetComponent<tk2dSprite>();
	}
	/// <summary>
	/// Fields are written in the order sprite id, scale, count, then one ID per unlock object.
	/// Deserialize reads them back in that same order, so the two methods must change together.
	/// </summary>
	override public void Serialize (BinaryWriter writer) {
		base.Serialize (writer);
		writer.Write(_sprite.spriteId);
		writer.Write(_sprite.scale);
		int numObjects = _actualUnlockObjects.Count;
		writer.Write(numObjects);
		for (int i = 0; i < numObjects; i++) {
			GameObject obj = _actualUnlockObjects[i];
			PeggleSerializable serializable = obj.GetComponent<PeggleSerializable>();
			writer.Write(serializable.serializableID);
		}
	}
	/// <summary>
	/// Each stored ID is resolved through the serialization manager right away, so the objects it
	/// names must already be registered when this runs.
	/// </summary>
	override protected void Deserialize (BinaryReader reader) {
		base.Deserialize(reader);
		_sprite.spriteId = reader.ReadInt32();
		_sprite.scale = reader.ReadVector3();
		int numObjects = reader.ReadInt32();
		_actualUnlockObjects = new List<GameObject>();
		SerializationManager serializationManager = Managers.serializationManager;
		for (int i = 0; i < numObjects; i++) {
			int id = reader.ReadInt32();
			PeggleSerializable serializable = serializationManager.GetSerializableByID(id);
			_actualUnlockObjects.Add(serializable.gameObject);
		}
		_physShape = null; // force physics to be recreated with correct size/position.
	}
	
	/// <summary>
	/// Five slots are used for four corners because the last point repeats the first to close the
	/// outline.
	/// </summary>
	private Vector3[] _physPolyPoints = new Vector3[5];
	override protected void CreatePhysicsObject (PhysWorld world) {
		if (_physShape == null || _physicsDirty) {
			// Create physics for this key guy.
			PhysShapePoly poly = _physShape as PhysShapePoly;
			if (poly == null) {
				poly = world.CreateShape_Poly(false);
				poly.SetUserData(this);
				poly.SetRestitution(restitution);
				poly.SetRolly(rolly);
				_physShape = poly;
			} else {
				// A shape that already exists is re-added to the world and reset before the new
				// points are added to it.
				world.AddShape(poly);
				poly.Reset();
			}
			
			Vector3 boxSize = _boxCollider.size;
			float halfX = boxSize.x * 0.5f;
			float halfY = boxSize.y * 0.5f;
			Vector3 center = _transform.position;
			// TransformPoint applies the key's rotation and scale to each corner; subtracting
			// center leaves points relative to the position set by SetPos below.
			_physPolyPoints[0] = _transform.TransformPoint(-halfX, -halfY, 0) - center;
			_physPolyPoints[1] = _transform.TransformPoint(-halfX,  halfY, 0) - center;
			_physPolyPoints[2] = _transform.TransformPoint( halfX,  halfY, 0) - center;
			_physPolyPoints[3] = _transform.TransformPoint( halfX, -halfY, 0) - center;
			_physPolyPoints[4] = _transform.TransformPoint(-halfX, -halfY, 0) - center;
			
			poly.AddPoints(_physPolyPoints);
			if (!poly.EnsureOutward(true)) {
				poly.InitFromPoints(false);
			}
			poly.SetPos(center.x, center.y);
		} else {
			world.AddShape(_physShape);
		}
	}
	
	/// <summary>
	/// Every unlock object is destroyed before the key itself.
	/// </summary>
	override public void OnCollision (PhysShape shape) {
		int count = _actualUnlockObjects.Count;
		for (int i = 0; i < count; i++) {
			GameObject unlockObj = _actualUnlockObjects[i];
			// Spew keys and unlock new objects!
			Managers.effectManager.PlayParticleEffect(unlockEffectPrefab, unlockObj.transform.position);
			Destroy(unlockObj);
		}
		Managers.soundManager.OnKeyHit(gameObject);
		Managers.effectManager.PlayParticleEffect(unlockEffectPrefab, _transform.position);
		Destroy (gameObject);
		Managers.boardManager.PreventCoinFlip();
	}
}
