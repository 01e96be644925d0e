// Stand-in for UnityEngine.AndroidJavaObject: answers as a device without the game's Java plug-ins would:
// calls do nothing and never throw; results are "not available" (false, null, 0, and -1 for an id from a Schedule... call).
// The Java plug-ins that have a stand-in (Plugins, by class name) answer their static calls themselves.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className)
        {
            this.className = className;
        }

        internal string className { get; private set; }

        private static readonly Dictionary<string, Func<string, object[], object>> Plugins = new Dictionary<string, Func<string, object[], object>>
        {
            { "com.ea.ultra.UltraPlugin", UltraPlugin.CallStatic },
            { "com.ea.local_notification_scheduler.LocalNotificationScheduler", LocalNotificationScheduler.CallStatic },
        };

        public void CallStatic(string methodName, params object[] args)
        {
            Func<string, object[], object> plugin;
            if (Plugins.TryGetValue(className, out plugin)) plugin(methodName, args);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            Func<string, object[], object> plugin;
            if (Plugins.TryGetValue(className, out plugin)) return (ReturnType)plugin(methodName, args);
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
