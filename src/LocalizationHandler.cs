using System.Collections.Generic;
using System.IO;
using MiniJSON;

namespace POCPCLauncher
{
    public class LocalizationHandler
    {
        public static LocalizationHandler Instance { get; } = new LocalizationHandler();

        private Dictionary<string, object> _texts = new Dictionary<string, object>();

        public void Load(string file)
        {
            _texts = Json.Deserialize(File.ReadAllText(file)) as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        public bool TryGetText(string key, out string text)
        {
            text = key != null && _texts.TryGetValue(key, out var value) ? value as string : null;
            return text != null;
        }
    }
}
