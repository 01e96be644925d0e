using UnityEngine;
using System.IO;

/// <summary>
/// Non-serializable version of PeggleSerializable that handles manager classes who are MonoBehaviours but aren't pooled for reuse
/// </summary>
public abstract class PeggleSerializableManager : MonoBehaviour
{
	public enum SerializableManagerType
	{
		/// <summary>
		/// Written as a single byte and used as the registry key, so only one manager per type can
		/// be live.
		/// </summary>
		NotSerializable = -1,
		BoardManager,
		PlayerScoreManager,
		BossScoreManager,
		MasterPowersManager,
		PegManager,
		ObjectivesManager
	}

	public abstract SerializableManagerType serializableType { get; }
	
	protected PeggleSerializableManager()
	{
	}


	//Unity attribute method: Called when the object enters scope the first time
	protected virtual void Awake()
	{
		//Register ourselves with the manager with our unique type
		Managers.serializationManager.RegisterManager( this );
	}

	/// <summary>
	/// DeserializeManagers consumes this type byte before calling Deserialize, so overrides append
	/// after it.
	/// </summary>
	public virtual void Serialize(BinaryWriter writer)
	{
		//Write header info
		writer.Write( (byte) serializableType );
	}

	public virtual void Deserialize(BinaryReader reader)
	{
	}
}
