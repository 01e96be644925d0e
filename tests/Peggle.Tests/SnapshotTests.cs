// The board's state snapshot (SerializationManager, every ReadyToShoot): the BinaryWriter/BinaryReader extensions that
// write and read the objects' vectors and rotations among their other values.
using System.IO;
using UnityEngine;
using Xunit;

public class SnapshotTests
{
    [Fact]
    public void VectorsAndRotationsReadBackInTheOrderTheyWereWritten()
    {
        Vector3 position = new Vector3(1.5f, -2.25f, 0.125f);
        Vector3 scale = new Vector3(-1f, 3f, 7.5f);
        Quaternion rotation = new Quaternion(0.1f, -0.2f, 0.3f, 0.9f);
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        // As LinePhysics.Serialize: a sprite id, points, a scale, then a flag; and an object's rotation.
        writer.Write(42);
        writer.Write(position);
        writer.Write(scale);
        writer.Write(rotation);
        writer.Write(true);

        BinaryReader reader = new BinaryReader(new MemoryStream(stream.ToArray()));
        Assert.Equal(42, reader.ReadInt32());
        Assert.Equal(position, reader.ReadVector3());
        Assert.Equal(scale, reader.ReadVector3());
        Quaternion read = reader.ReadQuaternion();
        Assert.Equal((rotation.x, rotation.y, rotation.z, rotation.w), (read.x, read.y, read.z, read.w));
        Assert.True(reader.ReadBoolean());
        Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
    }
}
