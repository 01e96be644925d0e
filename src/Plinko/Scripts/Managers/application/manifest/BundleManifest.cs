using UnityEngine;
using System.Collections.Generic;

/**
 * BundleManifest class.
 */
public class BundleManifest : MonoBehaviour {

    // Fields --------------------------------------------------
    /*!
     * The levels contained in the bundle
     */
    public string scenesPath;
    /*!
     * The metamap scene in this bundle
     */
    public string metamapScene;
    /*!
     * The scene name where levels should be inserted into the flow
     */
    public string insertLevelsAfter;
    /*!
     * The level names
     */
    public List<LevelInfo> levelNames;
}
