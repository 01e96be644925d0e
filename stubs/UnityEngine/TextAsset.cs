// Stand-in for UnityEngine.TextAsset: the bytes of a data file and their UTF-8 text (Resources.Load makes these from files).
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset(byte[] bytes)
        {
            _bytes = bytes ?? new byte[0];
        }

        // UTF-8 without a byte-order mark.
        public string text
        {
            get
            {
                int skip = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(_bytes, skip, _bytes.Length - skip);
            }
        }

        public override string ToString() { return text; }
    }
}
