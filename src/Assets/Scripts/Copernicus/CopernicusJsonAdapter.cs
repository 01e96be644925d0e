/*
 * Adapts MiniJSON's Serialize and Deserialize to the Copernicus.IJson encode and decode calls.
 */
using UnityEngine;

public class CopernicusJsonAdapter : Copernicus.IJson
{
	public override string jsonEncode( object json )
	{
		return MiniJSON.Json.Serialize(json);
	}

	public override object jsonDecode( string json )
	{
		return MiniJSON.Json.Deserialize(json);
	}
}
