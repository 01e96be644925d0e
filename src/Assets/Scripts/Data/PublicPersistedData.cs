/*
 * Holds the public part of a player's save (schema version, highest level played and a player ID)
 * and converts it to and from a JSON object whose values are all strings.
 */
using System.Collections;
using MiniJSON;
using System.Collections.Generic;
using System;

using Endure;

public class PublicPersistedData : PersistableData {

	private const string ServerBucketKey = "PublicPersistedData";

	public static int CurrentSchemaVersion = 1;
	public int schemaVersion = CurrentSchemaVersion;
	public int maxLevelPlayed = 0;
	public string playerFBID;

	public string getServerBucket() { return ServerBucketKey; }

	private const string SchemaVersionKey = "schemaVersion";
	private const string MaxLevelPlayedKey = "maxLevelPlayed";
	private const string PlayerFBIDKey = "playerFBID";
	/// <summary>
	/// Shared by every instance; Serialize fills it, serializes it and clears it before returning.
	/// </summary>
	private static Hashtable _dataToSerialize = new Hashtable();

	public string Serialize() {
		_dataToSerialize.Add(SchemaVersionKey, schemaVersion.ToString());
		_dataToSerialize.Add(MaxLevelPlayedKey, maxLevelPlayed.ToString());
		_dataToSerialize.Add(PlayerFBIDKey, playerFBID);
		string result = Json.Serialize(_dataToSerialize);
		_dataToSerialize.Clear();
		return result;
	}

	/// <summary>
	/// Any failure, such as bad JSON, a missing key or a non-numeric value, is swallowed and
	/// returns null, so callers must check for null.
	/// </summary>
	public static PublicPersistedData Deserialize(string data) {
		PublicPersistedData toReturn = null;
		try {
			var output = (Dictionary<string, object>)Json.Deserialize(data);

			int schemaVersion = Int32.Parse((string)output[SchemaVersionKey]);
			int maxLevelPlayed = Int32.Parse((string)output[MaxLevelPlayedKey]);
			string playerFBID = (string)output[PlayerFBIDKey];

			toReturn = new PublicPersistedData();
			toReturn.schemaVersion = schemaVersion;
			toReturn.maxLevelPlayed = maxLevelPlayed;
			toReturn.playerFBID = playerFBID;
		} catch {};

		return toReturn;
	}
}
