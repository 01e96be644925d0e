using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
public class SerializationManager : MonoBehaviour {
	
	/// <summary>
	/// Every snapshot buffer is preallocated at this size. A MemoryStream over a fixed array cannot
	/// grow, so a state larger than 65536 bytes fails on write.
	/// </summary>
	public const int MaxSnapshotSize = 65536;
	
	private const string ManagerMarker = "MANAGER";
	private const string ObjectMarker = "OBJECT";

	public GameObject[] serializablePrefabs;
	
	
	//Max number of outstanding state snapshots we're going to manage at any one time
	public int maxStateSnapshots;
	
	private Dictionary<Transform, int> _parentTransformToIDMap;
	private Dictionary<int, Transform> _idToParentTransformMap;
	

	//Mapping of serializable instances to their unique IDs
	private Dictionary<int, PeggleSerializable> _idToSerializableMap = new Dictionary<int, PeggleSerializable>();
	/// <summary>
	/// Buffers move between these two lists and are never reallocated after Start.
	/// </summary>
	private List<StateSnapshot> _reservedStateSnapshots = new List<StateSnapshot>(); //Unused snapshots, will be available for adding/removing

	private List<StateSnapshot> _activeStateSnapshots = new List<StateSnapshot>();   //Any state snapshots we're done generating and might restore at some point
	
	//Mapping of managers and those instances
	private Dictionary<PeggleSerializableManager.SerializableManagerType, PeggleSerializableManager> _managers = new Dictionary<PeggleSerializableManager.SerializableManagerType, PeggleSerializableManager>();
	
	//Holder for serializables that are written out before the deferred ones
	private List<PeggleSerializable> _serializables;
	
	//We may delay deserializing some serializables for various reasons, primarily because some serializables might depend
	//on other serializables to be deserialized
	private List<PeggleSerializable> _deferredSerializables;
	
	private int _nextSnapshotID;
	
	
	
	//Events
	
	//Triggered when a state snapshot is about to be restored
	public event Action OnBeforeStateSnapshotRestore;
	//Triggered when a state snapshot is restored
	public event Action OnStateSnapshotRestored;


	void Start() {
		//Allocate our reserved state snapshots
		for( int i = 0; i < maxStateSnapshots; i++ )
		{
			StateSnapshot snapshot = new StateSnapshot();
			_reservedStateSnapshots.Add( snapshot );
		}
	}
	
	/// <summary>
	/// Visits all transforms that have children in the hierarchy of `rootTransform`
	/// </summary>
	private void VisitTransformsInHierarchy( Transform rootTransform, Action<Transform> callback)
	{
		// Post-order: a node's descendants are visited before the node itself. Leaves are skipped,
		// and the root is never passed to the callback.
		int childCount = rootTransform.childCount;
		for( int i = 0; i < childCount; i++ ) {
			Transform child = rootTransform.GetChild(i);
			if( child.childCount > 0 ) {
				VisitTransformsInHierarchy( child, callback );
				
				callback( child );
			}
		}
	}
	
	//Indexes each parent transform in the level hierarchy using a local key
	private void InitializeParentTransformToIDMap()
	{
		_parentTransformToIDMap = new Dictionary<Transform, int>();
		_idToParentTransformMap = new Dictionary<int, Transform>();

		Transform levelTransform = Managers.objectRegistry.levelObjects.transform;
		
		// The level root is ID 0. Other parents take IDs from 1 in visit order, skipping
		// serializables, whose own IDs are separate.
		_parentTransformToIDMap[levelTransform] = 0;
		_idToParentTransformMap[0] = levelTransform;
		
		int nextParentID = 1;
		//Visit all nodes in the levelTransform's tree and assign an ID to the parent transforms (as long as the current one isn't a serializable)
		VisitTransformsInHierarchy( levelTransform, delegate(Transform parent) {

			PeggleSerializable serializable = parent.GetComponent<PeggleSerializable>();
			if( serializable == null)
			{
				_parentTransformToIDMap[parent] = nextParentID;
				_idToParentTransformMap[nextParentID] = parent;
				nextParentID++;
			}
		});
	}
	
	
	//Generates a snapshot of the game state apt for the current board state
	public void GenerateStateSnapshot()
	{
		//Make sure we're initialized first
		if( _parentTransformToIDMap == null )
		{
			// Built once, on the first snapshot. Parents added to the level later have no ID and
			// are written as -1.
			InitializeParentTransformToIDMap();
		}
		
		//Use an existing, reserved snapshot if available, otherwise discard the oldest outstanding
		//snapshot to retrieve its memory allocation (which will then be used by a newly serialized snapshot)
		StateSnapshot snapshot = null;
		if( _reservedStateSnapshots.Count > 0 )
		{
			snapshot = _reservedStateSnapshots[0];
			_reservedStateSnapshots.RemoveAt( 0 );			
		}
		else
		{
			// No free buffer, so the oldest active snapshot is recycled. At most maxStateSnapshots
			// stay restorable.
			snapshot = _activeStateSnapshots[0];
			_activeStateSnapshots.RemoveAt( 0 );			
		}
		
		// Writing starts at offset 0 over old contents. Stale bytes past the new end are never
		// read, because restore is driven by the counts written first.
		MemoryStream stream = new MemoryStream(snapshot.data);
		BinaryWriter writer = new BinaryWriter(stream);
		
		// Snapshot IDs keep increasing even though buffers are reused.
		snapshot.id = _nextSnapshotID++;
		
		//Serialize the objects
		SerializeManagers( writer );
		SerializeObjects( writer );
		
		//Flush the stream to finalize the data buffer
		writer.Flush();		
		
		//Queue it as an outstanding state snapshot
		_activeStateSnapshots.Add( snapshot );
		
		PDebug.Log("Serialized bytes = " + stream.Length + ", " + stream.Position + ", snapshotID=" + snapshot.id);
		writer.Close();	
	}
	
	//Serializes the managers
	private void SerializeManagers( BinaryWriter writer )
	{
		ICollection<PeggleSerializableManager> managerValues = _managers.Values;
		// Dictionary order doesn't matter. Each record carries its type byte, which picks the
		// target on restore.
		writer.Write( managerValues.Count );
		
		foreach( PeggleSerializableManager manager in managerValues )
		{
			writer.Write(ManagerMarker);
			manager.Serialize( writer );
		}
	}
	
	//Deserializes the managers
	private void DeserializeManagers( BinaryReader reader )
	{
		int managerCount = reader.ReadInt32();
		for(int i = 0; i < managerCount; i++)
		{
			string marker = reader.ReadString();
			// The marker catches a reader that has drifted out of step with the writer.
			if(marker != ManagerMarker)
				throw new Exception("Invalid serialized state: incorrect manager marker = " + marker);
				
			PeggleSerializableManager.SerializableManagerType handlerType = (PeggleSerializableManager.SerializableManagerType)reader.ReadByte();
			// Throws if the snapshot names a manager type that isn't registered now.
			PeggleSerializableManager manager = _managers[handlerType];
			
			manager.Deserialize( reader );
		}	
	}
	
	//Serializes the objects
	private void SerializeObjects( BinaryWriter writer )
	{
		//The number of objects we've instantiated so far
		ICollection<PeggleSerializable> serializableValues = _idToSerializableMap.Values;
		// Created once and cleared after each use, so snapshots don't reallocate them.
		if(_serializables == null)
		{
			_serializables = new List<PeggleSerializable>(serializableValues.Count);
			_deferredSerializables = new List<PeggleSerializable>(serializableValues.Count);
		}
		
		foreach(PeggleSerializable serializable in serializableValues)
		{
			if( serializable.serializableType == PeggleSerializable.SerializableType.NotSerializable )
				continue;
		
			//Defer objects that have their own internal dependencies that might otherwise cause cyclical dependencies where the referrer and
			//referree dependencies are inconsistent
			if( serializable.hasDependencies )
			{
				// Written after all plain objects, so by the time these are restored, the objects
				// they refer to already exist.
				_deferredSerializables.Add( serializable );
			}
			else
			{

				_serializables.Add( serializable );
			}
		}
		
		//Write out our objects
		int primaryCount = _serializables.Count;
		int deferredCount = _deferredSerializables.Count;
		int serializableCount = primaryCount + deferredCount;
		// One count covers both groups. The reader just reads that many records.
		writer.Write( serializableCount );
		
		//Write our base serializables
		for(int i = 0; i < primaryCount; i++)
		{
			writer.Write(ObjectMarker);
			_serializables[i].Serialize( writer );
		}
		
		//Write out deferred ones
		for(int i = 0; i < deferredCount; i++)
		{
			writer.Write(ObjectMarker);
			_deferredSerializables[i].Serialize( writer );
		}
		
		//Clear out our prepare serializables
		_serializables.Clear();
		_deferredSerializables.Clear();
	}

	private void DeserializeObjects( BinaryReader reader )
	{
		int serializableCount = reader.ReadInt32();
		
		for(int i = 0; i < serializableCount; i++)
		{
			string marker = reader.ReadString();
			if(marker != ObjectMarker)
				throw new Exception("Invalid serialized state: incorrect object marker = " + marker + ", " + i);

			//DeserializeObject will instantiate a serializable type if it hasn't already been seen in the serialized data
			PeggleSerializable.DeserializeObject(reader);
		}
	}
		
	//Are we able to restore the last snapshot? When ready to shoot, the newest snapshot is the current state, so at least two are needed
	public bool CanRestoreStateSnapshot()
	{
		int activeSnapshotThreshold = (Managers.boardManager.state == BoardManager.State.ReadyToShoot) ? 2 : 1;
		return _activeStateSnapshots.Count >= activeSnapshotThreshold;
	}
	
	//Restores the current game to the serialized state snapshot with the given id
	public void RestoreStateSnapshot( int snapshotID )
	{
		if( OnBeforeStateSnapshotRestore != null )
			OnBeforeStateSnapshotRestore();
		
		//Find the snapshot associated with the id
		int snapshotIndex = -1;
		int activeSnapshotCount = _activeStateSnapshots.Count;
		for(int i = 0; i < activeSnapshotCount; i++)
		{
			// If no snapshot matches, snapshotIndex stays -1 and the indexer below throws.
			if(_activeStateSnapshots[i].id == snapshotID)
			{
				snapshotIndex = i;
				break;
			}
		}
		
		StateSnapshot snapshot = _activeStateSnapshots[snapshotIndex];
		MemoryStream stream = new MemoryStream(snapshot.data);
		BinaryReader reader = new BinaryReader(stream);
		
		//Deserialize the managers
		DeserializeManagers( reader );

		//Restore the objects
		DeserializeObjects( reader );
		
		PDebug.Log("Deserialized bytes = " + stream.Length + ", " + stream.Position + ", snapshotID=" + snapshot.id);
		reader.Close();
		
		//We've generated new instances of our objects, the old ones were destroyed. Any outstanding snaphots that were generated before can't be restored with this new system
		//so we reuse them for future snapshots
		_reservedStateSnapshots.AddRange( _activeStateSnapshots );
		_activeStateSnapshots.Clear();
		
		//Notify listeners after a short delay
		this.InvokeAsync( 0.1f, () => {
			if( OnStateSnapshotRestored != null )
				OnStateSnapshotRestored();
				
			//We've restored the game state to an arbitrary world configuration, so need to fix up things like cannon/peg velocities, etc
			Managers.boardManager.RevealBoard();
				
			} );
	}

	public void RegisterManager( PeggleSerializableManager manager )
	{
		// A later registration of the same type replaces the earlier one.
		_managers[manager.serializableType] = manager;
	}
	
	//We assign a temporary id to newly instantiated serializables, they'll be overriden during deserialization, so we can update our maps as new ones are created
	public void NotifySerializableCreated( PeggleSerializable serializable )
	{
		// Keyed by ID, so a second object with the same ID replaces the first in the map.
		_idToSerializableMap[serializable.serializableID] = serializable;
	}
	
	public void NotifySerializableDestroyed( PeggleSerializable serializable )
	{
		_idToSerializableMap.Remove( serializable.serializableID );
	}

	public PeggleSerializable GetSerializableByID( int serializableID )
	{
		PeggleSerializable serializable = null;
		_idToSerializableMap.TryGetValue( serializableID, out serializable );
		return serializable;
	}
	
	public int GetParentTransformID( Transform parent )
	{
		// Parents that aren't indexed come back as -1.
		int parentID = -1;
		if(!_parentTransformToIDMap.TryGetValue( parent, out parentID ))
		{
			parentID = -1;
		}
		
		return parentID;
	}

	public Transform GetParentTransformByID( int parentID )
	{
		Transform parent = null;
		_idToParentTransformMap.TryGetValue( parentID, out parent );
		return parent;
	}
	
	public int GetLastSnapshotID()
	{
		// Newest snapshot. Requires at least one active snapshot.
		return _activeStateSnapshots[_activeStateSnapshots.Count - 1].id;
	}
}
