/// <summary>
/// Holds one snapshot's id and its fixed-size, reusable serialization buffer.
/// </summary>
public class StateSnapshot
{
	public int id = -1;
	//Serialization buffer
	public byte[] data = new byte[SerializationManager.MaxSnapshotSize];
}
