using System;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;

namespace POCPCLauncher
{
    public static class MiniJsonHelper
    {
        public static T Deserialize<T>(string json) where T : new()
        {
            if (!(Json.Deserialize(json) is Dictionary<string, object> values))
            {
                throw new FormatException($"{typeof(T).Name}: the text is not a JSON object");
            }

            var result = new T();
            foreach (var property in typeof(T).GetProperties())
            {
                if (property.CanWrite && values.TryGetValue(property.Name, out var value))
                {
                    property.SetValue(result, value == null ? null : Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            return result;
        }
    }
}
