/**
 * BundleInfo class.
 */
public class BundleInfo {
    public string key = null;
    /// <summary>
    /// Stays -1 until the manager first parses this key, so a negative value marks the bundle as
    /// new and queues it.
    /// </summary>
    public int bundleVersion = -1;
    public string appMinVersion = null;
    public string manifestFile = null;
    public string levelsFile = null;
    public string metamapFile = null;
    public BundleManifest manifest = null;
    public bool levelsAvailable = false;
    public bool metamapAvailable = false;
}
