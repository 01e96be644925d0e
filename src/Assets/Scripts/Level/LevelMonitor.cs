/*
 * Sets up the named paths of the scene hierarchy and, in play mode, creates the global objects.
 * Those objects come from the "GlobalObjects" resource, and only one instance is ever made. The
 * class also runs in edit mode, but Awake creates nothing there.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LevelMonitor : MonoBehaviour {
	public const string SceneRootPath = "/Scene Root";
	public const string LevelObjectsPath = "/Scene Root/Level Objects";
	public const string LevelPrefabsPath = "/Scene Root/Level Prefabs";
	
	private const string SceneRootName = "Scene Root";
	private const string LevelObjectsName = "Level Objects";
	private const string LevelPrefabsName = "Level Prefabs";
	private const string GlobalObjectsName = "_GlobalObjects";
	private const string GlobalObjectsResourcePath = "GlobalObjects";
	
	private const string GASystemTrackerPath = "/GA_SystemTracker";
	private const string MasterCelebrationPath = "/Scene Root/Level Prefabs/MasterCelebration";
	private const string SharedDataPath = "/SharedData";
	private const string FireButtonPath = "/Scene Root/Level Prefabs/FireButton";
	
	public GameObject pegPrefab;
	public GameObject brickPrefab;
	public GameObject[] corePrefabs;
	public GameObject[] levelPrefabs;
	public Mesh[] meshesToClear;
	public Material[] materialsToReset;
	
	private bool _ignoreBrokenPrefabs = false;
	private bool _prefabsLocked = true;
	
	/// <summary>
	/// Static, so all LevelMonitor instances in every scene share this one reference.
	/// </summary>
	private static GameObject _globalObjects = null;
	
	void Awake () {
		if (Application.isPlaying) {
			CreateGlobalObjects();
		}
	}
	
	void Update () {
	}
	
	public static void CreateGlobalObjects () {
		// Returns early after the first creation, so later scenes reuse the same objects.
		if (_globalObjects != null) {
			return;
		}
		
		_globalObjects = (GameObject)Instantiate(Resources.Load<GameObject>(GlobalObjectsResourcePath));
		_globalObjects.name = GlobalObjectsName;
		
		// Keeps the instance alive across scene loads, which makes the static reference stay
		// valid.
		DontDestroyOnLoad(_globalObjects);
	}
}
