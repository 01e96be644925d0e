// Stand-in for UnityEngine.AssetBundle: a downloaded bundle. Here a bundle file (served by WWW from the server folder)
// is text: the signature "UnityRaw", then the Resources path of its main asset, optionally "#ComponentType" to name a
// component of that prefab, e.g. "UnityRaw Bundles/Manifest#BundleManifest". The main asset is loaded through Resources.
using System;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal const string Signature = "UnityRaw";

        private readonly string _assetPath;
        private readonly string _componentType;
        private Object _mainAsset;
        private bool _loaded;
        private bool _unloaded;

        private AssetBundle(string assetPath, string componentType)
        {
            _assetPath = assetPath;
            _componentType = componentType;
            name = assetPath;
        }

        // A bundle from downloaded bytes, or null when they are not a bundle.
        internal static AssetBundle FromBytes(byte[] data)
        {
            if (data == null || data.Length < Signature.Length) return null;
            string text = Encoding.UTF8.GetString(data);
            if (!text.StartsWith(Signature, StringComparison.Ordinal)) return null;
            string spec = text.Substring(Signature.Length).Trim();
            int hash = spec.IndexOf('#');
            return hash < 0 ? new AssetBundle(spec, null) : new AssetBundle(spec.Substring(0, hash).Trim(), spec.Substring(hash + 1).Trim());
        }

        public Object mainAsset
        {
            get
            {
                if (_unloaded) return null;
                if (!_loaded)
                {
                    _loaded = true;
                    _mainAsset = Resources.Load(_assetPath);
                    GameObject prefab = _mainAsset as GameObject;
                    if (_componentType != null && prefab != null)
                    {
                        _mainAsset = null;
                        foreach (Component component in prefab.GetComponents<Component>())
                        {
                            if (component.GetType().Name == _componentType || component.GetType().FullName == _componentType)
                            {
                                _mainAsset = component;
                                break;
                            }
                        }
                    }
                }
                return _mainAsset;
            }
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            _unloaded = true;
            _mainAsset = null;
        }
    }
}
