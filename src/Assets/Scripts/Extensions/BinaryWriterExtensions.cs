/*
 * Writes a Vector3 as three floats and a Quaternion as four, in x, y, z, w order;
 * BinaryReaderExtensions must read them back in that same order.
 */
using System.IO;
using UnityEngine;

public static class BinaryWriterExtensions
{
    public static void Write(this BinaryWriter writer, Vector3 vector)
    {
        writer.Write(vector.x);
        writer.Write(vector.y);
        writer.Write(vector.z);
    }

    public static void Write(this BinaryWriter writer, Quaternion quaternion)
    {
        writer.Write(quaternion.x);
        writer.Write(quaternion.y);
        writer.Write(quaternion.z);
        writer.Write(quaternion.w);
    }
}
