using UnityEngine;

// This script is added to meta map scenes so that LevelMonitor compoenents are created when the scnen is run
// by itself, which lets us test the scene on its own. In the real level, the global objects are set up instead.
[ExecuteInEditMode]
public class MetaMapMonitor : MonoBehaviour {
    /// <summary>
    /// Also runs in edit mode, so the global objects are created only while playing.
    /// </summary>
    void Awake() {
        if (Application.isPlaying) {
            LevelMonitor.CreateGlobalObjects();
        }
    }
}
