/**
 * DownloadInfo class.
 */
public class DownloadInfo {
    /// <summary>
    /// Numeric order breaks priority ties in the manager's sort: Manifest, then Metamap, then
    /// Levels.
    /// </summary>
    public enum DownloadType {
        Manifest = 0,
        Metamap,
        Levels
    }

    public BundleInfo bundleInfo = null;
    public DownloadType type = DownloadType.Manifest;
    public int priority = 0;
    public bool ensureDownload = false;
}
