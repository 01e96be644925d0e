// Stand-in for EA Endure's ObjectParser: turns an object's public fields into a dictionary (lists and nested objects
// turned the same way) for Json.Serialize.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Endure
{
    public static class ObjectParser
    {
        public static Dictionary<string, object> toJsonDictionary(object obj)
        {
            var result = new Dictionary<string, object>();
            foreach (FieldInfo field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                result[field.Name] = ToJsonValue(field.GetValue(obj));
            }
            return result;
        }

        private static object ToJsonValue(object value)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value is IDictionary)
            {
                return value;
            }
            if (value is IList)
            {
                var items = new List<object>();
                foreach (object item in (IList)value)
                {
                    items.Add(ToJsonValue(item));
                }
                return items;
            }
            return toJsonDictionary(value);
        }
    }
}
