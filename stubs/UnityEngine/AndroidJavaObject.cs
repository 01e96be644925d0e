// Stand-in for UnityEngine.AndroidJavaObject: answers as a device without the game's Java plug-ins would:
// calls do nothing and never throw; results are "not available" (false, null, 0, and -1 for an id from a Schedule... call).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className)
        {
            this.className = className;
        }

        internal string className { get; private set; }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return NotAvailable<ReturnType>(methodName);
        }

        // An object field (e.g. UnityPlayer.currentActivity) exists; other fields read as their default.
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (typeof(FieldType) == typeof(AndroidJavaObject))
            {
                return (FieldType)(object)new AndroidJavaObject(className + "." + fieldName);
            }
            return default(FieldType);
        }

        private static T NotAvailable<T>(string methodName)
        {
            if (typeof(T) == typeof(int) && methodName != null && methodName.StartsWith("Schedule", StringComparison.Ordinal))
            {
                return (T)(object)(-1);
            }
            return default(T);
        }
    }
}
