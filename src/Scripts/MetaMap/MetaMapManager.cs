/*
 * Runs the meta map scene. On load it shows an age and terms gate or sends new users to a starting
 * level, gathers tagged nodes, crew gates and stage backgrounds into level-ordered lists and
 * lookup maps, and places the player indicator on the level to focus. LoadMetaMap sets static
 * fields before the scene loads; they carry the focus level, the level to tween from and an
 * autoload flag into the new instance, where SetFocusNodeAndPlayerIndicator reads and then clears
 * them. That method either snaps the indicator onto the focus node or, after timed delays and with
 * input blocked, tweens it there and then auto-clicks the target or unblocks input. Bundle and
 * private-data events re-scan the map when a new root arrives, or refresh gates and nodes and
 * rerun the focus step one frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MetaMapManager : MonoBehaviour
{
    /// <summary>
    /// Indexed by ageGateSettings minus one, so the array needs at least ageGateSettings entries or
    /// no gate dialog is spawned.
    /// </summary>
    public GameObject[] AgeGatePrefabs = {};
    public const int MinimumAge = 13;
    
    public GameObject indicatorPrefab;

    public MetaMapUIController uiController;            // Handles menu, buttons, etc
    public MetaMapBackgroundController backgroundController;    // Handles panning, zooming, panel fade overlays, etc

    public float levelTweenTime;

    public GameObject loadingDialogPrefab;

    /// <summary>
    /// Added to a normal node's position to place its idle and unlock particle effects; boss nodes
    /// use bossNodeEffectOffset for the idle effect.
    /// </summary>
    public Vector3 nodeEffectOffset;
    public Vector3 bossNodeEffectOffset;
    public GameObject normalNodeEffectPrefab;
    public GameObject bossNodeEffectPrefab;
    public GameObject unlockNormalNodeEffectPrefab;
    public GameObject unlockBossNodeEffectPrefab;

    /// <summary>
    /// Kept sorted by level scene index, so the last unlocked entry seen while iterating is the
    /// furthest unlocked level.
    /// </summary>
    private List<MetaMapNode> _mapNodes = new List<MetaMapNode>();
    private Dictionary<String, MetaMapNode> _mapNodesMap = new Dictionary<string, MetaMapNode>();
    private GameObject _playerIndicator;

    /// <summary>
    /// Keyed by the level each gate unlocks; _crewGatesOrdered holds the same gates sorted by that
    /// level's index.
    /// </summary>
    private Dictionary<String, MetaMapCrewGate> _crewGatesMap = new Dictionary<string, MetaMapCrewGate>();
    private List<MetaMapCrewGate> _crewGatesOrdered = new List<MetaMapCrewGate>();

    private Dictionary<String, MetaMapStageBackground> _stageBackgroundsMap = new Dictionary<string, MetaMapStageBackground>();

    /// <summary>
    /// Set only when a tween was started with auto-click allowed; DoTweenFromNodeComplete clicks it
    /// instead of unblocking input.
    /// </summary>
    private MetaMapClickable _autoClickNode;

    /// <summary>
    /// Static so values written by LoadMetaMap before the scene loads reach the instance created in
    /// the new scene.
    /// </summary>
    private static string _focusOnLevel;
    private static string _tweenFromLevel;
    public  static bool   allowAutoload;
    /// <summary>
    /// True from the start of an indicator tween until it completes; while set,
    /// SetFocusNodeAndPlayerIndicator returns at once.
    /// </summary>
    private bool _tweeningPlayerIndicator;

    private GameObject _lastUnlockedNodeEffect;
    private GameObject _focusNodeEffect;
    /// <summary>
    /// Seconds before the unlock effect or gate punch plays, before the indicator tween starts, and
    /// before an auto-click fires.
    /// </summary>
    public float effectStartDelay = 0.2F;
    public float tweenStartDelay = 1.5F;
    public float loadStartDelay = 0.2F;
    /// <summary>
    /// When unlimited lives are active and this many levels or fewer remain, the warning dialog
    /// replaces the tween; Awake can override it from tunables.
    /// </summary>
    public int masterHeartWarningLevels = 2;

    private float WaitForABTestsTimeout = 3.0f;

    private const float UpdateDelay = 0.5f;

    // <AGE GATE>
    private const String ABTestToSSettingKey = "tos_only";
    private const String ABTestAgeGateSettingKey = "coppa_only";
    private const String ABTestBothSettingKey = "coppa_and_tos";

    private String metricsLegalDlg = null;

    /// <summary>
    /// 1, 2 and 3 pick the COPPA, ToS and combined dialogs and metrics labels; the default 2 spawns
    /// AgeGatePrefabs[1] labelled "ToS".
    /// </summary>
    private int ageGateSettings = 2;

    private const string MetaMapNodeTag = "meta_map_node";
    private const string MetaMapCrewGateTag = "meta_map_crew_gate";
    private const string MetaMapBackgroundTag = "meta_map_background";

    /// <summary>
    /// Scene loaded for a user whose first level is still locked.
    /// </summary>
    private const string NewUserLevel = "level000";
    // </AGE GATE>

    private static MetaMapManager _instance = null;
    public static MetaMapManager instance {
        get {
            return _instance;
        }
    }

    public static bool IsInitialized() {
        return _instance != null;
    }

    void Awake() {
        // Set before anything else so code reached from the steps below can use instance.
        _instance = this;
        Application.targetFrameRate = 60;

        // <AGE GATE>
        DisplayAgeGate();
        // </AGE GATE>

        MetricsManager.ResetGameplayFields();
        SharedManagers.levelManager.ClearLevelSeriesData();

        BundleManager bundleManager = SharedManagers.bundleManager;
        // Handlers are attached before LoadAllMetamapData so events raised during that call are
        // not missed.
        bundleManager.OnMetamapDownloaded += OnMetamapDownloaded;
        bundleManager.OnMetamapLoaded += OnMetamapLoaded;

        bundleManager.LoadAllMetamapData();

        PersistedDataManager.instance.OnPrivateDataLoaded += OnPrivateDataLoaded;

        // Fills node and gate collections before Start places the indicator.
        SelectMapNodes();

        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            int? warningLevels;
            GameDataTunables.GetMasterHeartWarningLevelCount(out warningLevels);
            // Without a value the inspector or default warning count is kept.
            if (warningLevels.HasValue)
            {
                masterHeartWarningLevels = warningLevels.Value;
            }
        }
    }

    /// <summary>
    /// Registers for remote notifications only for verified users, then sends anyone whose level at
    /// index 0 is still locked to the new-user scene.
    /// </summary>
    private void LoadLevelForNewUsers()
    {
        if (AgeGateTOSDialog.IsUserAgeVerified(MetaMapManager.MinimumAge))
        {
            Platform.RegisterRemoteNotifications();
        }
        

        string firstLevelName = SharedManagers.levelManager.GetLevelInfo(0).sceneName;

        if (PersistedDataManager.instance.IsLevelLocked(firstLevelName))
        {
            SharedManagers.levelManager.DoSceneLoad(NewUserLevel);
        }
    }

    private void AgeGateAccepted()
    {
        // Capture ec metrics.
        int userAge = AgeGateTOSDialog.GetUserAge();
        // Sends the age only when it is above zero; otherwise an empty string goes in that field.
        MetricsManager.SendPELBERIXCustomEvents(
            "2652",
            "map",
            metricsLegalDlg,
            "Accept",
            (userAge > 0) ? userAge.ToString() : String.Empty,
            String.Empty,
            String.Empty,
            false);

        // Records the gate before loading so the same settings count as handled afterwards.
        AgeGateTOSDialog.RecordAgeGate(ageGateSettings);
        LoadLevelForNewUsers();
    }

    private void DisplayAgeGate()
    {
        // Any failed check below skips the dialog and goes straight to LoadLevelForNewUsers; when
        // the dialog is shown, that call waits for acceptance.
        if (!AgeGateTOSDialog.IsUserAgeVerified(MetaMapManager.MinimumAge))
        {
            // Keeps ageGateSettings within 1 to AgeGatePrefabs.Length, e.g. setting 3 with two
            // prefabs skips the dialog.
            if (ageGateSettings > 0 && AgeGatePrefabs.Length > 0 && ageGateSettings - 1 < AgeGatePrefabs.Length)
            {
                if (AgeGateTOSDialog.ShouldShow(ageGateSettings))
                {
                    metricsLegalDlg = "Unknown";
                    switch (ageGateSettings)
                    {
                        case 1:
                        {
                            metricsLegalDlg = "COPPA";
                            break;
                        }
                        case 2:
                        {
                            metricsLegalDlg = "ToS";
                            break;
                        }
                        case 3:
                        {
                            metricsLegalDlg = "COPPA_ToS";
                            break;
                        }
                    }

                    bool hideInterstitial = false;
                    GameObject dialog = DialogManager.SpawnDialog(AgeGatePrefabs[ageGateSettings - 1], hideInterstitial);
                    AgeGateTOSDialog ageGateDialog = dialog.GetComponent<AgeGateTOSDialog>();
                    // The acceptance callback, and with it the new-user load, is wired only when
                    // the spawned dialog has this component.
                    if (ageGateDialog != null)
                    {
                        ageGateDialog.AcceptanceCallBack = AgeGateAccepted;
                    }

                    // Capture ec metrics.
                    MetricsManager.SendPELBERIXCustomEvents(
                        "2652",
                        "map",
                        metricsLegalDlg,
                        String.Empty,
                        String.Empty,
                        String.Empty,
                        String.Empty,
                        false);
                }
                else
                {
                    LoadLevelForNewUsers();
                }
            }
            else
            {
                LoadLevelForNewUsers();
            }
        }
        else
        {
            LoadLevelForNewUsers();
        }
    }

    /// <summary>
    /// Crew gates are refreshed before nodes, then the focus step waits one frame and tweens from
    /// the indicator's current spot.
    /// </summary>
    private void OnPrivateDataLoaded()
    {
        UpdateAllCrewGates();
        UpdateAllNodes();
        StartCoroutine(DelayThenSetFocusNodeAndPlayerIndicator(false));
    }

    public void DoPlayerIndicatorUpdate(bool autoClickIfAllowed)
    {
        StartCoroutine(DelayThenSetFocusNodeAndPlayerIndicator(autoClickIfAllowed));
    }

    IEnumerator DelayThenSetFocusNodeAndPlayerIndicator(bool autoClickIfAllowed)
    {
        // Waits one frame so state set by the nodes and gates in this frame is in place before the
        // focus step runs.
        yield return null;
        SetFocusNodeAndPlayerIndicator(true, autoClickIfAllowed);
    }

    void OnDestroy()
    {
        // Clears the static accessor so IsInitialized reports false once the scene is gone, then
        // detaches from the shared managers that outlive it.
        _instance = null;

        BundleManager bundleManager = SharedManagers.bundleManager;
        bundleManager.OnMetamapDownloaded -= OnMetamapDownloaded;
        bundleManager.OnMetamapLoaded -= OnMetamapLoaded;

        PersistedDataManager.instance.OnPrivateDataLoaded -= OnPrivateDataLoaded;
    }
    
    // executes after Awake
	void Start () {
        // Points the UI manager's camera at the scene's main camera so UI input uses it.
        tk2dUIManager uiManager = GetComponent<tk2dUIManager>();
        uiManager.UICamera = Camera.main;
        // Called with defaults: no tween from the current position, but a tween still starts when
        // LoadMetaMap named a level to tween from.
        SetFocusNodeAndPlayerIndicator();

        StartCoroutine(CheckForNextLife());

        if (OnMetaMapStart != null)
        {
            OnMetaMapStart();
        }

        // Opens the life bank dialog on entry when no lives remain.
        if (LifeManager.instance.GetLifeCount() <= 0)
        {
            instance.uiController.ShowLifeBankDialog("AUTO_STARTUP");
        }

        MetricsManager.SendPELBERIXCustomEvents(
            "2646",
            "LOAD",
            String.Empty,
            String.Empty,
            String.Empty,
            String.Empty,
            String.Empty,
            false);
        
        string wellNamedContent = null;

        int boostsUsedCount = PersistedDataManager.instance.GetBoostsUsedCount();
        // This content request goes out only for users who have never used a boost; the two
        // requests below go out on every start and only when not logged in.
        if (boostsUsedCount == 0)
        {
            wellNamedContent = "no_boost_use";
            PDebug.LogColor("purple", "Requesting Upsight " + wellNamedContent + " content");
            Upsight.sendContentRequest(wellNamedContent);
        }

        wellNamedContent = "meta_map_start";
        PDebug.LogColor("purple", "Requesting Upsight " + wellNamedContent + " content");
        Upsight.sendContentRequest(wellNamedContent);

        if (!SharedManagers.facebookManager.IsFBLoggedIn())
        {
            wellNamedContent = "non_connect_metamap";
            PDebug.LogColor("purple", "Requesting Upsight " + wellNamedContent + " content");
            Upsight.sendContentRequest(wellNamedContent);
        }
	}


	/// <summary>
	/// Polls life regeneration every UpdateDelay seconds for as long as this component runs its
	/// coroutines.
	/// </summary>
	private IEnumerator CheckForNextLife() {

		while (true) {
			LifeManager.instance.CheckForNextLife ();
			yield return new WaitForSeconds(UpdateDelay);
		}
	}
	
	//called once right after Awake
	public event Action OnMetaMapStart;

    /// <summary>
    /// Rebuilds every collection from tagged scene objects; Dictionary.Add throws if two nodes
    /// share a level name, two gates share an unlocked level or two backgrounds share a first
    /// level.
    /// </summary>
    private void SelectMapNodes() {
        _mapNodes.Clear();
        _mapNodesMap.Clear();
        GameObject[] mapNodesArray = GameObject.FindGameObjectsWithTag(MetaMapNodeTag);
        foreach (GameObject mapNode in mapNodesArray) {
            MetaMapNode mmn = mapNode.GetComponent<MetaMapNode>();
            _mapNodes.Add(mmn);
            _mapNodesMap.Add(mmn.levelSceneName, mmn);
        }
        // Sorting gives level order, which the focus search and gate index lookups depend on.
        _mapNodes.Sort(SortMapNodeByLevelIndex);

        _crewGatesMap.Clear();
        _crewGatesOrdered.Clear();
        GameObject[] crewGatesArray = GameObject.FindGameObjectsWithTag(MetaMapCrewGateTag);
        foreach (GameObject crewGate in crewGatesArray) {
            MetaMapCrewGate cg = crewGate.GetComponent<MetaMapCrewGate>();
            _crewGatesMap.Add(cg.unlockedLevelName, cg);
            _crewGatesOrdered.Add(cg);
        }
        _crewGatesOrdered.Sort(SortCrewGateByLevelIndex);

        _stageBackgroundsMap.Clear();
        GameObject[] backgroundArray = GameObject.FindGameObjectsWithTag(MetaMapBackgroundTag);
        foreach (GameObject background in backgroundArray) {
            MetaMapStageBackground mmbg = background.GetComponent<MetaMapStageBackground>();
            _stageBackgroundsMap.Add(mmbg.firstLevelSceneName, mmbg);
        }
    }

    private static int SortMapNodeByLevelIndex(MetaMapNode a, MetaMapNode b) {
        return a.GetLevelSceneIndex().CompareTo(b.GetLevelSceneIndex());
    }

    private static int SortCrewGateByLevelIndex(MetaMapCrewGate a, MetaMapCrewGate b) {
        LevelManager lm = SharedManagers.levelManager;
        return lm.GetLevelIndex(a.unlockedLevelName).CompareTo(lm.GetLevelIndex(b.unlockedLevelName));
    }

    public MetaMapCrewGate GetCrewGateForLevel(string levelName) {
        if (_crewGatesMap.ContainsKey(levelName)) {
            return _crewGatesMap[levelName];
        }
        return null;
    }

    /// <summary>
    /// Picks the node to focus: the requested level if unlocked, else the furthest unlocked node,
    /// swapped for a crew gate when that level's gate is active. It then moves the camera there,
    /// places or tweens the indicator, and clears the static request fields.
    /// </summary>
    private void SetFocusNodeAndPlayerIndicator(bool tweenFromCurrentPosition = false, bool autoClickIfAllowed = true) {
        if (_tweeningPlayerIndicator) { return; }

        LevelManager lm = SharedManagers.levelManager;
        PersistedDataManager pdm = PersistedDataManager.instance;
        MetaMapClickable focusNode = null;

        MetaMapClickable defaultFocusNode = null;
        MetaMapClickable tweenFromNode = null;

        // One pass finds the requested node if unlocked, the last unlocked node in level order,
        // and the node to tween from.
        foreach (var mmn in _mapNodes) {
            bool isLocked = pdm.IsLevelLocked(mmn.levelSceneName);
            if (mmn.levelSceneName == _focusOnLevel && !isLocked) {
                focusNode = mmn;
            }
            if (!isLocked) {
                defaultFocusNode = mmn;
            }
            if (mmn.levelSceneName == _tweenFromLevel) {
                tweenFromNode = mmn;
            }
        }

        if (_focusOnLevel == null) {
            var nodeName = ((MetaMapNode)defaultFocusNode).levelSceneName;
            var seriesFinalLevel = lm.GetFinalLevelInSeries(nodeName);
            if (seriesFinalLevel != null && lm.HasCompletedLevel(seriesFinalLevel)) {
                var unseriesedLevelIndex = lm.GetLevelIndex(seriesFinalLevel) + 1;
                if(unseriesedLevelIndex < lm.levelNames.Count) {
                    _focusOnLevel = lm.GetLevelInfo(unseriesedLevelIndex).sceneName;
                }
            }
        }

        // When the requested level was not found unlocked, focus falls back to the furthest
        // unlocked node and _focusOnLevel is renamed to match it for the gate lookup.
        if (focusNode == null) {
            focusNode = defaultFocusNode;
            _focusOnLevel = ((MetaMapNode)defaultFocusNode).levelSceneName;
        }

        bool blockedByCrewGate = false;
        if (focusNode != null) {
            PDebug.Log(">>>>> _focusOnLevel = " + _focusOnLevel);
            MetaMapCrewGate crewGate = GetCrewGateForLevel(_focusOnLevel);
            if (crewGate != null) {
                CrewGateManager.instance.UpdateCrewGateState();
                // Gate state is refreshed first so the active check uses current data; an active
                // gate becomes both focus and fallback so the indicator stops at the gate.
                blockedByCrewGate = CrewGateManager.instance.IsCrewGateActive(_focusOnLevel);
                PDebug.Log("Crew gate active: " + blockedByCrewGate);
                PDebug.Log(">>>>> blockedByCrewGate = " + blockedByCrewGate + ", crewGate = " + crewGate);
                if (blockedByCrewGate) {
                    focusNode = crewGate;
                    defaultFocusNode = crewGate;
                }
            } else {
                PDebug.Log(">>>>> crewGate = null");
            }
            backgroundController.FocusOnNode(focusNode);
        } else {
            PDebug.Log(">>>>> _focusOnLevel = null");
        }

        PDebug.Log(">>>>> allowAutoClick = " + autoClickIfAllowed + ", _autoloadNextLevel = " + MetaMapManager.allowAutoload + " blockedByCrewGate = " + blockedByCrewGate);
        if (focusNode == null) {
            focusNode = defaultFocusNode;
        }

        // Old effects are destroyed first so repeated calls do not stack particle effects.
        if (_lastUnlockedNodeEffect != null) {
            Destroy(_lastUnlockedNodeEffect);
            _lastUnlockedNodeEffect = null;
        }

        if (_playerIndicator == null) {
            _playerIndicator = (GameObject)Instantiate(indicatorPrefab);
        }

        Transform indicatorTransform = _playerIndicator.transform;
        // Parented to the map root so the indicator moves with map panning and new map content.
        indicatorTransform.parent = backgroundController.mapRoot.transform;

        if (_focusNodeEffect != null) {
            Destroy(_focusNodeEffect);
            _focusNodeEffect = null;
        }

        bool doNodeTween = false;
        // We don't want to get here if the focus node is the same as the tween node (move indicator to tween node).
        // That is also the scenario where the tween node is null.
        // In other most other cases, tweenToLevel is null
        if (tweenFromNode != null || tweenFromCurrentPosition) {
            // In the return-user flow the indicator is snapped onto the focus node with no tween;
            // doNodeTween stays false, so the snap block below also runs.
            if (MessageManager.instance.WillShowReturnUserFlow())
            {
                Vector3 focusNodePosition = focusNode.transform.position;
                focusNodePosition.z = indicatorTransform.position.z;
                indicatorTransform.position = focusNodePosition;
            }
            else if (PersistedDataManager.instance.GetUnlimitedLivesActive() &&
                LifeManager.instance.GetMasterHeartRemainingLevelCount(false) <= masterHeartWarningLevels)
            {
                uiController.ShowMasterHeartWarningDialog();
            }
            else
            {
                // Starts from where the indicator already is when tweening from the current
                // position, otherwise from the named node; z always comes from the prefab.
                Vector3 tweenFromPosition = GetNewIndicatorPosition(tweenFromCurrentPosition ? indicatorTransform.position : tweenFromNode.transform.position);
                indicatorTransform.position = tweenFromPosition;

                doNodeTween = true;

                if (focusNode is MetaMapNode) {
                    var focusLevelNode = focusNode as MetaMapNode;
                    // Only a level not yet completed gets the unlock effect, so returning to a
                    // finished level just moves the indicator.
                    if (focusLevelNode != null && !lm.HasCompletedLevel(focusLevelNode.levelSceneName)) {
                        this.InvokeAsync(effectStartDelay, () => { PlayUnlockEffect(focusLevelNode); });
                    }
                }
                else if (focusNode is MetaMapCrewGate) {
                    float highlightGrowthScale = 1.3F;
                    this.InvokeAsync(effectStartDelay, () => {
                        EffectManager.PunchScale(focusNode.gameObject, highlightGrowthScale, 0.2F, 0.2F, iTween.EaseType.linear, iTween.EaseType.linear);
                    });
                }

                // Input stays blocked from here until the tween completes, or through the
                // auto-click when one is queued.
                uiController.BlockInput(true);

                // Auto-click needs both the caller's permission and the autoload flag set by
                // LoadMetaMap.
                var doAutoClick = autoClickIfAllowed && MetaMapManager.allowAutoload;
                this.InvokeAsync(tweenStartDelay, () => { DoTweenFromNode(tweenFromPosition, focusNode, doAutoClick); });
            }
        }
        
        // Without a tween the indicator is placed directly on the fallback node, and a normal or
        // boss idle effect is attached to that node.
        if (!doNodeTween) {
            Transform focusNodeTransform = ((MonoBehaviour)defaultFocusNode).transform;
            MetaMapNode mmn = defaultFocusNode as MetaMapNode;
            if (mmn != null) {
                bool isBossBattleNode = (mmn.nodeType == MetaMapNodeType.BossBattle);
                GameObject nodeEffectPrefab = isBossBattleNode ? bossNodeEffectPrefab : normalNodeEffectPrefab;
                Vector3 nodeEffectPosition = isBossBattleNode ? bossNodeEffectOffset : nodeEffectOffset;
                _lastUnlockedNodeEffect = EffectManager.PlayMetaMapParticleEffect(
                    nodeEffectPrefab, focusNodeTransform.position + nodeEffectPosition, null, focusNodeTransform, this);
            }

            indicatorTransform.position = GetNewIndicatorPosition(focusNodeTransform.position);
        }

        // Clear pending flags
        _focusOnLevel = null;
        _tweenFromLevel = null;
        MetaMapManager.allowAutoload = false;
    }

    /// <summary>
    /// Keeps x and y from the target and takes z from the prefab, e.g. target (3, 4, 10) with
    /// prefab z of -1 gives (3, 4, -1).
    /// </summary>
    private Vector3 GetNewIndicatorPosition(Vector3 targetPos) {
        Vector3 indicatorPosition = targetPos;

        // This last line is important because map picking uses a Z offset
        indicatorPosition.z = indicatorPrefab.transform.position.z;

        return indicatorPosition;
    }

    private void PlayUnlockEffect(MetaMapNode focusNode) {
        Transform focusNodeTransform = focusNode.transform;
        GameObject unlockEffectPrefab = (focusNode.nodeType == MetaMapNodeType.BossBattle) ?
            unlockBossNodeEffectPrefab : unlockNormalNodeEffectPrefab;
        // Stored in _focusNodeEffect so the next focus pass destroys it.
        _focusNodeEffect = EffectManager.PlayMetaMapParticleEffect(
            unlockEffectPrefab, focusNodeTransform.position + nodeEffectOffset, null, focusNodeTransform, this);

        gameObject.GetComponent<Audio_MetaMapManager>().UnlockMetaMapNode(focusNode.gameObject);
    }

    /// <summary>
    /// Sets the tweening flag first so overlapping focus requests are ignored while the value tween
    /// drives the indicator through the two handlers named below by string.
    /// </summary>
    private void DoTweenFromNode(Vector3 fromPosition, MetaMapClickable toNode, bool allowAutoClick) {
        _tweeningPlayerIndicator = true;
        if (allowAutoClick) {
            _autoClickNode = toNode;
        }
        else {
            _autoClickNode = null;
        }
        Vector3 toPosition = GetNewIndicatorPosition(toNode.transform.position);

        Hashtable tweenData = new Hashtable();
        tweenData["from"] = fromPosition;
        tweenData["to"] = toPosition;
        tweenData["time"] = levelTweenTime;
        // iTween finds these methods by name on the target object, so renaming them stops updates
        // and completion.
        tweenData["onupdate"] = "DoTweenFromNodeUpdate";
        tweenData["onupdatetarget"] = gameObject;
        tweenData["oncomplete"] = "DoTweenFromNodeComplete";
        tweenData["oncompletetarget"] = gameObject;
        iTween.ValueTo(gameObject, tweenData);
    }

    private void DoTweenFromNodeUpdate(Vector3 position) {
        _playerIndicator.transform.position = position;
    }

    /// <summary>
    /// Clears the tweening flag; a queued auto-click fires after loadStartDelay with input still
    /// blocked, otherwise input is restored here.
    /// </summary>
    private void DoTweenFromNodeComplete() {
        _tweeningPlayerIndicator = false;
        if (_autoClickNode != null) {
            this.InvokeAsync(loadStartDelay, _autoClickNode.ProcessClick);
        }
        else {
            uiController.BlockInput(false);
        }
    }

    public void UpdateAllNodes() {
        int nodesCount = _mapNodes.Count;
        for (int x = 0; x < nodesCount; x++) {
            _mapNodes[x].UpdateState();
        }
    }

    public void UpdateCurrentCrewGate() {
        // Updates only the gate keyed by the crew gate name stored in persisted data, if such a
        // gate is on the map.
        MetaMapCrewGate cg = GetCrewGateForLevel(PersistedDataManager.instance.GetCrewGateName());
        if (cg != null) {
            cg.UpdateCrewGate();
        }
    }

    /// <summary>
    /// Updates every gate in level order, then notifies listeners once.
    /// </summary>
    public void UpdateAllCrewGates() {
        int crewGatesCount = _crewGatesOrdered.Count;
        for (int x = 0; x < crewGatesCount; x++) {
            _crewGatesOrdered[x].UpdateCrewGate();
        }

        if (OnCrewGateUpdated != null) {
            OnCrewGateUpdated();
        }
    }

    public event Action OnCrewGateUpdated;
    
    /// <summary>
    /// Stores the focus request before loading the scene; with no focus level given, the currently
    /// loaded level name is used.
    /// </summary>
    public static void LoadMetaMap(string focusOnLevel = null, string tweenFromLevel = null, bool autoloadNextLevel = false) {
        _focusOnLevel = (focusOnLevel != null) ? focusOnLevel : Application.loadedLevelName;
        _tweenFromLevel = tweenFromLevel;
        MetaMapManager.allowAutoload = autoloadNextLevel;
        SharedManagers.levelManager.LoadLevel("metamap");
    }

    // 
    // BundleManager Interface
    // 

    // Download new metamap data, based on GameDataResource.MetamapKeyField
    private void OnMetamapDownloaded(string key)
    {
        SharedManagers.bundleManager.LoadMetamapData(key);
    }

    // When the metamap bundle loads, assume it's child object is the new map root and send it to the
    // background controller to add it to the map root container and apply new bounds.
    private void OnMetamapLoaded(String key, String rootObjectName)
    {
        // Finds the root by name, so it must be unique in the scene or GameObject.Find may return
        // a different object.
        GameObject nextMetamapRoot = GameObject.Find(rootObjectName);
        if (nextMetamapRoot)
        {
            Transform newMetamapRootTransform = nextMetamapRoot.transform;
            Transform mapRootTransform = backgroundController.mapRoot.transform;

            // Setting parent keeps world position, so the local position is saved and restored to
            // keep the root at its own offset inside mapRoot.
            Vector3 nextLocalPosition = newMetamapRootTransform.localPosition;

            newMetamapRootTransform.parent = mapRootTransform;
            newMetamapRootTransform.localPosition = nextLocalPosition;
            newMetamapRootTransform.localScale = Vector3.one; // Just to be sure.

            // Pass the new root object to the background controller to apply max bounds.
            // Normally bounds are applied, assuming the new metamap is the center.
            // If there is an existing metamap, the bounds will expand to assimilate both metamaps.
            backgroundController.ApplyNewMetamapBounds(nextMetamapRoot);

            // Update mapnodes referenced in MetaMapManager
            SelectMapNodes();
        }
    }

    public void ShowLoadingDialog(string levelSceneName)
    {
        GameObject loadingDialogInstance = (GameObject) Instantiate(loadingDialogPrefab);
        GUIMetaMapLoadingDialog loadingDialog = loadingDialogInstance.GetComponent<GUIMetaMapLoadingDialog>();
        loadingDialog.DownloadLevel(levelSceneName);
    }

    // 
    // Utility methods for game objects
    // 

    public MetaMapNode GetNodeForLevel(string levelSceneName) {
        MetaMapNode mmn = null;
        _mapNodesMap.TryGetValue(levelSceneName, out mmn);
        return mmn;
    }

    /// <summary>
    /// Returns the gate's position in level order, e.g. gates for levels at indices 20 and 40 give
    /// 1 for the second, or -1 when the level has no gate.
    /// </summary>
    public int GetCrewGateIndex(string levelSceneName) {
        if (!_crewGatesMap.ContainsKey(levelSceneName)) {
            return -1;
        }

        for (int x = 0, numCrewGates = _crewGatesOrdered.Count; x < numCrewGates; x++) {
            MetaMapCrewGate mmcg = _crewGatesOrdered[x];
            if (mmcg.unlockedLevelName == levelSceneName) {
                return x;
            }
        }
        PDebug.LogError("Missing crew gate info in GetCrewGateIndex for level " + levelSceneName);
        return -1;
    }

    private MetaMapCrewGate GetCrewGateForIndex(int index) {
        if (index < 0 || index >= _crewGatesOrdered.Count) {
            return null;
        }
        return _crewGatesOrdered[index];
    }

    /// <summary>
    /// Levels with no stage background are ignored.
    /// </summary>
    public void UpdateStageBackground(string firstLevelName, bool isUnlocked) {
        MetaMapStageBackground mmbg = null;
        if (_stageBackgroundsMap.TryGetValue(firstLevelName, out mmbg)) {
            mmbg.SetIsUnlocked(isUnlocked);
        }
    }

    public bool HasAutoClickNode()
    {
        // Relies on the explicit bool conversion of the stored node, which is false when none is
        // stored.
        return (bool)_autoClickNode;
    }
}
