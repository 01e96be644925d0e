// Stand-in for EA Nimble's MarshalUtility: reads the NULL-terminated lists that the native Nimble library returns,
// of UTF-8 strings (ids) or of key/value string pairs (the pid map). The lists stay the native side's.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public static class MarshalUtility
{
    public static string[] ConvertPtrToArray(IntPtr list)
    {
        List<string> strings = new List<string>();
        for (int i = 0; list != IntPtr.Zero && Marshal.ReadIntPtr(list, i * IntPtr.Size) != IntPtr.Zero; i++)
        {
            strings.Add(Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(list, i * IntPtr.Size)));
        }
        return strings.ToArray();
    }

    public static Dictionary<string, string> ConvertPtrToDictionary(IntPtr pairs)
    {
        Dictionary<string, string> map = new Dictionary<string, string>();
        string[] keysAndValues = ConvertPtrToArray(pairs);
        for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
        {
            map[keysAndValues[i]] = keysAndValues[i + 1];
        }
        return map;
    }
}
