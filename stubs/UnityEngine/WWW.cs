// Stand-in for UnityEngine.WWW: never reaches the network. A URL is answered from the server folder
// (setting PEGGLE_SERVER_ROOT, default the repository's stubs/Server):
//   GET  scheme://host/path?query  -> the file <root>/host/path (query ignored; "index" when the path is empty or ends in '/');
//        a missing file gives the error "404 Not Found".
//   POST (WWW with a body)         -> the body is appended as one line to <root>/host/path.posted, and the answer is the
//        file <root>/host/path if it exists, else an empty body.
// With PEGGLE_OFFLINE=1 every request fails as it would on a device without a connection.
// The request is done on the frame after the one it was made in (Time.frameCount has moved on); a coroutine that
// yields it waits until then (YieldInstruction.keepWaiting).
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : YieldInstruction, IDisposable
    {
        private readonly int _frameMade;
        private byte[] _bytes;
        private string _error;
        private Texture2D _texture;
        private AssetBundle _assetBundle;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Hashtable headers)
        {
            this.url = url;
            _frameMade = Time.frameCount;
            Answer(url, postData);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public string url { get; private set; }

        public bool isDone { get { return Time.frameCount > _frameMade; } }

        internal override bool keepWaiting { get { return !isDone; } }

        public float progress { get { return isDone ? 1f : 0f; } }

        // Null while the request runs and when it succeeded.
        public string error { get { return isDone ? _error : null; } }

        public byte[] bytes { get { return isDone && _bytes != null ? _bytes : new byte[0]; } }

        public string text
        {
            get
            {
                byte[] data = bytes;
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        // The answer as an image; data that is not a PNG or JPEG gives Unity's 8 x 8 placeholder.
        public Texture2D texture
        {
            get
            {
                if (!isDone) return null;
                if (_texture == null)
                {
                    _texture = new Texture2D(8, 8);
                    _texture.LoadImage(_bytes);
                }
                return _texture;
            }
        }

        // The answer as an asset bundle (see AssetBundle), or null when it is not one.
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone) return null;
                if (_assetBundle == null) _assetBundle = AssetBundle.FromBytes(_bytes);
                return _assetBundle;
            }
        }

        public void Dispose()
        {
            _bytes = null;
        }

        private void Answer(string url, byte[] postData)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
            {
                _error = "Malformed URL";
                return;
            }
            if (Environment.GetEnvironmentVariable("PEGGLE_OFFLINE") == "1")
            {
                _error = "Could not resolve host: " + uri.Host;
                return;
            }
            string root = ServerRoot();
            if (root == null)
            {
                _error = "Could not resolve host: " + uri.Host;
                return;
            }
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            if (path.Length == 0 || path.EndsWith("/", StringComparison.Ordinal)) path += "index";
            string[] parts = (uri.Host.ToLowerInvariant() + path).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                if (part == "..")
                {
                    _error = "404 Not Found";
                    return;
                }
            }
            string file = Path.Combine(root, Path.Combine(parts));

            if (postData != null)
            {
                string line = Encoding.UTF8.GetString(postData).Replace("\r", " ").Replace("\n", " ");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllText(file + ".posted", line + "\n");
                _bytes = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                return;
            }
            if (!File.Exists(file))
            {
                _error = "404 Not Found";
                return;
            }
            _bytes = File.ReadAllBytes(file);
        }

        private static string ServerRoot()
        {
            string root = Environment.GetEnvironmentVariable("PEGGLE_SERVER_ROOT");
            if (!string.IsNullOrEmpty(root)) return root;
            return EngineLoop.FindRepoFolder("stubs/Server");
        }
    }
}
