using UnityEngine;
using System.IO;

/// <summary>
/// The core data structure for the serialization manager, this notes a game object can be serialized and deserialized.
/// Register the serialization prefab you want to be tracked and loaded in the serialization manager
/// </summary>
public abstract class PeggleSerializable : MonoBehaviour
{
	//Describes the serializable type, specialized by each serializable
	public enum SerializableType
	{
		/// <summary>
		/// Values index serializablePrefabs and are written as one byte, so reordering or inserting
		/// entries breaks the prefab lookup and every stored snapshot.
		/// </summary>
		NotSerializable = -1,
		Peg,
		Brick,
		Blocker,
		Key,
		Egg,
		Baddie,
		TimeBomb,
		DroppableThing,
		ExplodingBarrel,
		ToggleButton,
		FirePit,
		NonCollideLine,
		/// <summary>
		/// Pinned to 12, the same value it would take implicitly, so AutoCannon follows as 13.
		/// </summary>
		Warp = 12,
		AutoCannon,
	}
	
	//Read-only serializable type value, set by subclasses
	public abstract SerializableType serializableType { get; }
	
	//The ID for the next serializable created. Incremented each time an object is uniquely instantiated
	private static int _nextSerializableID = 0;
	
	//Marks whether serializableID will be initialized or not
	private static bool _initializeSerializableID = true;
	//Our serializable ID that matches the one in the editor
	private int _serializableID = -1;
	
	//Expose `serializableID`
	public int serializableID
	{
		get { return _serializableID; }
	}
	
	//A broad indicator of whether or not this serializable has components with their own dependencies that need to be considered while serializing.
	public virtual bool hasDependencies
	{
		get { return false; }
	}
	
	protected PeggleSerializable()
	{
	}
	
	//Unity attribute method: Called when the object is first loaded, before Start() is called
	protected virtual void Awake()
	{
		//When serializing, the actual level objects are deleted and new ones are created on top
		//of them, these new ones should not be assigned new serializable IDs, otherwise these
		//new objects will have different serializable IDs than their corresponding serialized
		//ones.
		if (_serializableID < 0 && _initializeSerializableID && Managers.InstanceInitialized())
		{
			// IDs come from one static counter shared by all subclasses and are not reused after
			// destruction. Objects woken before Managers is ready stay at -1 and are never
			// registered.
			_serializableID = _nextSerializableID;
			_nextSerializableID++;
			
			Managers.serializationManager.NotifySerializableCreated(this);
		}
	}
	
	//Unity attribute method: Called when the object is destroyed
	protected virtual void OnDestroy()
	{
		Managers.serializationManager.NotifySerializableDestroyed(this);
	}
	
	//Serializes this serializable
	public virtual void Serialize( BinaryWriter writer )
	{
		//Check for bogus serializable id
		if(serializableType < 0 || (int)serializableType >= Managers.serializationManager.serializablePrefabs.Length)
			PDebug.LogError("Invalid serializable type: " + (int) serializableType + ", " + serializableType);
			
		//Write header info
		writer.Write( (byte)serializableType );
		//Check for uninintialized serializable ids,
		if(_serializableID < 0)
			PDebug.LogError("Unintialized serializableID: " + _serializableID + ", " + name + ", " + serializableType);
		
		//Write our unique serializable id
		writer.Write( _serializableID );
		//Write our name, since objects are cloned from prefabs with the same name, we need to carry our instance name around
		writer.Write( name );
		
		//Write our current activation state
		writer.Write(gameObject.activeSelf);
		
		//Write our parent, by only providing the parent, we're potentially limiting the serialized state of the object tree by one level, however, since the bulk of the level 
		//is arranged flatly, this should have minor consequences
		Transform transform = this.transform;
		// Parents with no index, including a parent that is itself a serializable, are written as
		// -1. On restore, -1 looks up to null, which puts the object at the scene root.
		int parentID = Managers.serializationManager.GetParentTransformID(transform.parent);
		writer.Write( parentID );
		
		//Write our local transform info inside of transform
		writer.Write( transform.localPosition );
		// Record layout is type byte, ID, name, active flag, parent ID, position, rotation, scale.
		// DeserializeObject and Deserialize read it back in exactly this order.
		writer.Write( transform.localRotation );
		writer.Write( transform.localScale );
	}
	
	/// <summary>
	/// Deserializes the instance from a reader
	/// </summary>
	public static GameObject DeserializeObject(BinaryReader reader)
	{
		//Read object info from the header
		SerializableType serializableType = (SerializableType) reader.ReadByte();
		// The type and ID are read even when the object already exists, to keep the stream
		// aligned. The type is only used to pick a prefab.
		int serializableID = reader.ReadInt32();
		string name = reader.ReadString();
		
		// An object still alive under this ID is updated in place. Otherwise a fresh prefab
		// instance is built.
		PeggleSerializable serializable = Managers.serializationManager.GetSerializableByID( serializableID );
		if(serializable == null)
		{
			//The serializable doesn't exist yet, we need to create it if we have it in a prefab
			
			//If we're instancing a new object, we need to make sure we prevent generating new serializable ids or else
			//these ids won't match up with the ones from the serialization
			_initializeSerializableID = false;
			
			//Sanity check on serializable type
			if( serializableType < 0 || (int) serializableType >= Managers.serializationManager.serializablePrefabs.Length )
				PDebug.LogError( "Invalid serializable type: " + (int) serializableType + ", " + serializableType );
	
			// ID assignment is off across Instantiate because Awake runs inside it and would
			// otherwise take a new ID from the counter.
			GameObject serializablePrefab = Managers.serializationManager.serializablePrefabs[(int) serializableType];
			GameObject instance = (GameObject)GameObject.Instantiate(serializablePrefab);
			serializable = instance.GetComponent<PeggleSerializable>();
			// Set after Awake has run, then registered under the ID restored from the stream.
			serializable._serializableID = serializableID;
			Managers.serializationManager.NotifySerializableCreated( serializable );
	
			//Make sure the name was set before we could possibly use the serializable
			instance.name = name;
			
			//Done instantiation, switch serializable ids back on
			_initializeSerializableID = true;
		}
		
		//Deserialize the full object
		serializable.Deserialize( reader );
		return serializable.gameObject;
	}

	/// <summary>
	/// Continues from the active flag. The header was already consumed by DeserializeObject.
	/// Overrides must read their extra data in the same position their Serialize wrote it.
	/// </summary>
	protected virtual void Deserialize( BinaryReader reader )
	{
		//Restore our name, set by DeserializeObject
		//Restore our own activation state
		bool isActive = reader.ReadBoolean();
		gameObject.SetActive(isActive);
		
		//Restore our parent node
		int parentID = reader.ReadInt32();
		Transform parent = Managers.serializationManager.GetParentTransformByID( parentID );
			
		Transform transform = this.transform;
		// Assigning parent keeps the world pose, so the local values are applied after the parent
		// is set.
		transform.parent = parent;
		
		//Restore our local transform info within that parent
		transform.localPosition = reader.ReadVector3();
		transform.localRotation = reader.ReadQuaternion();
		transform.localScale = reader.ReadVector3();
	}
}
