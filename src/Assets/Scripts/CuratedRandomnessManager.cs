/*
 * Keeps a peg board changing between shots. It listens to the board's state changes and to peg hit
 * and removal events, and queues touched or removed pegs for refill. At each refill it either
 * tweens only those pegs back in, or runs a timed shuffle that recolours and re-armors every peg
 * on the board, moves obstacles and drops some of them. It tells the board manager the refill is
 * done only after every refill tween and drop tween it started has finished. Pooled refill-target
 * objects carry the tweens, and their completion callbacks empty the dictionaries that the
 * coroutines poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;


public class CuratedRandomnessManager : MonoBehaviour, ABTestable
{
    /// <summary>
    /// Number of refill targets made up front in Awake; more are created on demand when the pool
    /// runs dry, so this only sets the starting pool size.
    /// </summary>
    private const int InitialRefillTargetsCount = 25;
    private const string RefillTargetsBucketName = "CuratedRandomnessRefillTargets";
    /// <summary>
    /// Keys that ApplyABTestVariables matches against the incoming variable names; any key not
    /// listed here is ignored.
    /// </summary>
    private const string ABTestVariableMaxObjectiveCount = "cr_max_objective_count";
    private const string ABTestVariableMinObjectiveCount = "cr_min_objective_count";
    private const string ABTestVariableReserveObjectiveCount = "cr_reserve_objective_count";
    private const string ABTestVariableShuffle = "cr_shuffle";
    private const string ABTestVariableMaxObstacleCount = "cr_max_obstacle_count";
    private const string ABTestVariableMinObstacleCount = "cr_min_obstacle_count";
    private const string ABTestVariableMaxGoopCount = "cr_max_goop_count";
    private const string ABTestVariableMinGoopCount = "cr_min_goop_count";
    private const string ABTestVariableMaxFullArmorCount = "cr_max_full_armor_count";
    private const string ABTestVariableMinFullArmorCount = "cr_min_full_armor_count";
    private const string ABTestVariableMaxGreenPegCount = "cr_max_green_peg_count";
    private const string ABTestVariableMinGreenPegCount = "cr_min_green_peg_count";
    /// <summary>
    /// Tag of scene objects whose transforms become obstacle spawn points; a point counts as
    /// occupied while it has any child.
    /// </summary>
    private const string SpawnMarkerTag = "curated_randomness_spawn_marker";
    private const string ShuffleTimeStringID = "CuratedRandomnessShuffleTime";
    private const string PegsLeftStringID = "CuratedRandomnessPegsLeft";

    public bool refillPegs;

    /// <summary>
    /// When set, every refill with pending pegs runs the full shuffle; otherwise only the touched
    /// and removed pegs are refilled and recoloured.
    /// </summary>
    public bool shufflePegsEveryShot;
    public bool doFakeCrumble;
    public float shuffleShakeTime;
    public Vector3 shuffleShakeAmount;
    /// <summary>
    /// Number of recolour passes during the shake; values below 1 are treated as 1, and the shake
    /// time is split evenly across the passes.
    /// </summary>
    public int shuffleShifts;
    public int shuffleMinDropPegs;
    public int shuffleMaxDropPegs;
    public float shuffleDropPegsTime;
    public float shuffleDropPegsTargetY;
    public iTween.EaseType shuffleDropPegsEaseType;

    /// <summary>
    /// Red peg bounds for each randomize pass; Awake may override them from GameDataTunables, and
    /// the A/B variables may override them too.
    /// </summary>
    public int minRedPegs;
    public int maxRedPegs;
    /// <summary>
    /// Red pegs held back from the goal: while progress is below goal minus this reserve, no more
    /// reds are added than would reach that lower target.
    /// </summary>
    public int reserveRedPegs;

    public int minGreenPegs;
    public int maxGreenPegs;

    /// <summary>
    /// Refilled pegs and spawned obstacles tween in from this vertical offset, each after a random
    /// delay between the min and max below.
    /// </summary>
    public float newPegStartOffsetY;
    public float newPegTweenDelayMin;
    public float newPegTweenDelayMax;
    public float newPegTweenTime;

    public GameObject refillTargetPrefab;
    public GameObject pegPrefab;
    public GameObject[] obstaclePrefabs;
    /// <summary>
    /// Clamped in Awake so the max never exceeds the number of spawn markers and the min never
    /// exceeds the max.
    /// </summary>
    public int minObstacles;
    public int maxObstacles;
    /// <summary>
    /// Per-obstacle probability, from 0 to 1 and tested against Random.value, that an existing
    /// obstacle is dropped off the board during a shuffle.
    /// </summary>
    public float obstacleDropChance;
    /// <summary>
    /// Per-slot probability that an open obstacle slot is filled on a later refill; the first fill
    /// ignores it.
    /// </summary>
    public float obstacleSpawnChance;

    public Vector3 shuffleTextPosition;

    /// <summary>
    /// One entry per armor type with its min and max counts; entries are also added at run time by
    /// GetArmorParametersForType for types not set here.
    /// </summary>
    public List<ArmorParameters> armorSettings;

    /// <summary>
    /// Pegs touched or removed since the last refill; filled by OnPegRemoved and cleared at the end
    /// of RefillPegs.
    /// </summary>
    private readonly List<Peg> _pegsToRefill = new List<Peg>();
    /// <summary>
    /// Reused buffer holding every peg still on the board during a shuffle pass, so the list is not
    /// reallocated each shot.
    /// </summary>
    private readonly List<Peg> _pegsToRandomize = new List<Peg>();
    /// <summary>
    /// Pegs currently falling off the board, mapped to their original parent and local transform;
    /// the shuffle coroutine waits until this is empty.
    /// </summary>
    private readonly Dictionary<Peg, DroppedPegInfo> _droppedPegs = new Dictionary<Peg, DroppedPegInfo>();
    /// <summary>
    /// True until the first RefillPegs board state; that first refill always shuffles, and
    /// RefillObstacles spawns its full count while this is still true.
    /// </summary>
    private bool _firstStateChange = true;

    /// <summary>
    /// Red pegs believed to be on the board; used to cap new reds when not shuffling and rebuilt
    /// from scratch on each shuffle pass.
    /// </summary>
    private int _redPegCount;
    private int _greenPegCount;
    private List<CuratedRandomnessRefillTarget> _refillTargets = new List<CuratedRandomnessRefillTarget>(InitialRefillTargetsCount);
    
    /// <summary>
    /// Objects currently tweening into place, mapped to the pooled target carrying them; coroutines
    /// poll until this dictionary is empty.
    /// </summary>
    private Dictionary<GameObject, CuratedRandomnessRefillTarget> _refillTweens = new Dictionary<GameObject, CuratedRandomnessRefillTarget>();
    private Transform _refillTargetsBucketTransform;
    private float _tweenDelayRange;
    private float _pegRadius = -1f;

    private List<Transform> _spawnPoints = new List<Transform>();
    private List<GameObject> _obstacles = new List<GameObject>();

    /// <summary>
    /// Red pegs hit per effective shot, updated after each shot; the value is only reported through
    /// telemetry.
    /// </summary>
    private float _averageRedPegsPerShot;
    /// <summary>
    /// Shots that did not gain the player a ball; shots that raised the ball count are left out of
    /// the average.
    /// </summary>
    private int _effectiveShotCount;
    private int _ballCountAtStartOfShot;
    /// <summary>
    /// Obstacles whose drop tween is still running; each is destroyed and removed when its tween
    /// completes.
    /// </summary>
    private List<GameObject> _droppedObstacles = new List<GameObject>();

    /// <summary>
    /// Drop particle effect attached to each falling peg, returned to the object pool when that
    /// peg's drop finishes.
    /// </summary>
    private Dictionary<Peg, GameObject> _particleFXList = new Dictionary<Peg, GameObject>();

    private Peg _currentPlaceholderPeg;
    /// <summary>
    /// Red pegs found on the board by the last shuffle pass before they were cleared; a later pass
    /// in the same call will not put back fewer reds than this.
    /// </summary>
    private int _redPegsLastShot;

    /// <summary>
    /// Counts from the most recent randomize pass, sent as a custom metrics event on every
    /// RefillPegs board state.
    /// </summary>
    int telemetry_addRedPegsCount;
    float telemetry_averageRedPegsPerShot;
    int telemetry_addObstaclesCount;
    int telemetry_addGoopCount;
    int telemetry_addFullArmorCount;
    int telemetry_addOtherArmorCount;     

    /// <summary>
    /// Applies per-level tunables first so that the red and green bounds are in place before any
    /// randomizing. Then, only when refilling is enabled, it builds the target pool, subscribes to
    /// board and peg events, gathers spawn markers, clamps the obstacle bounds and places the first
    /// obstacles. Example: 4 markers with maxObstacles 6 and minObstacles 5 give max 4, then min 4.
    /// RefillObstacles runs here while _firstStateChange is still true, so the desired count is
    /// spawned without the spawn-chance roll. A/B registration happens whether or not refilling is
    /// on.
    /// </summary>
    void Awake()
    {
        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            int? newReserve, minRed, maxRed, minGreen, maxGreen;
            GameDataTunables.GetCuratedRandomnessData(Managers.boardManager.levelDescriptiveName, out newReserve, out minRed, out maxRed, out minGreen, out maxGreen);
            // A null tunable keeps the inspector value, so a level can override any subset of the
            // five numbers.
            reserveRedPegs = newReserve.HasValue && newReserve.HasValue ? newReserve.Value : reserveRedPegs;
            minRedPegs = minRed.HasValue && minRed.HasValue ? minRed.Value : minRedPegs;
            maxRedPegs = maxRed.HasValue && maxRed.HasValue ? maxRed.Value : maxRedPegs;
            minGreenPegs = minGreen.HasValue && minGreen.HasValue ? minGreen.Value : minGreenPegs;
            maxGreenPegs = maxGreen.HasValue && maxGreen.HasValue ? maxGreen.Value : maxGreenPegs;
        }

        if(refillPegs)
        {
            _tweenDelayRange = newPegTweenDelayMax - newPegTweenDelayMin;
            InitializeRefillTargets();
            
            Managers.boardManager.OnStateChanged += OnBoardStateChanged;
            Managers.pegManager.OnPegRemoved += OnPegRemoved;
            Managers.pegManager.OnPegTouched += OnPegTouched;

            GameObject[] markers = GameObject.FindGameObjectsWithTag(CuratedRandomnessManager.SpawnMarkerTag);
            int markersLength = markers.Length;
            for (int i = 0; i < markersLength; i++)
            {
                _spawnPoints.Add(markers[i].transform);
            }
            maxObstacles = Math.Min(_spawnPoints.Count, maxObstacles);
            minObstacles = Math.Min(maxObstacles, minObstacles);

            RefillObstacles();
        }

        SharedManagers.abTestManager.RegisterTestable(this);
    }
    /// <summary>
    /// Unregisters from the A/B manager to match the registration made in Awake.
    /// </summary>
    private void OnDestroy()
    {
        SharedManagers.abTestManager.UnregisterTestable(this);
    }
    /// <summary>
    /// Creates an inactive holder under the level objects and fills the pool with targets parented
    /// to it; targets return under this holder when their tween ends.
    /// </summary>
    private void InitializeRefillTargets()
    {
        GameObject levelObjects = Managers.objectRegistry.levelObjects;
        GameObject bucketObject = new GameObject(RefillTargetsBucketName);
        bucketObject.SetActive(false);
        _refillTargetsBucketTransform = bucketObject.transform;
        _refillTargetsBucketTransform.parent = levelObjects.transform;
        _refillTargetsBucketTransform.localPosition = Vector3.zero;
        _refillTargetsBucketTransform.localScale = Vector3.one;

        for(int i = 0; i < InitialRefillTargetsCount; i++)
        {
            CuratedRandomnessRefillTarget refillTarget = CreateRefillTarget();
            _refillTargets.Add(refillTarget);
        }
    }
    /// <summary>
    /// Instantiates one refill target under the pool holder with a zeroed local position and unit
    /// scale; the prefab must carry a CuratedRandomnessRefillTarget component, or null is returned.
    /// </summary>
    private CuratedRandomnessRefillTarget CreateRefillTarget()
    {
        GameObject refillTargetObject = (GameObject)Instantiate(refillTargetPrefab);
        Transform refillTargetTransform = refillTargetObject.transform;
        refillTargetTransform.parent = _refillTargetsBucketTransform;
        refillTargetTransform.localPosition = Vector3.zero;
        refillTargetTransform.localScale = Vector3.one;

        return refillTargetObject.GetComponent<CuratedRandomnessRefillTarget>();
    }
    /// <summary>
    /// Only the refill, shot-in-progress and shot-complete states matter here; all other states are
    /// ignored.
    /// </summary>
    private void OnBoardStateChanged(BoardManager.State currentState)
    {
        switch(currentState)
        {
            case BoardManager.State.RefillPegs:
                HandleRefillPegsStateChange();
                break;
            case BoardManager.State.ShotInProgress:
                HandleShotInProgressStateChange();
                break;
            case BoardManager.State.ShotComplete:
                HandleShotCompleteStateChange();
                break;
        }
    }
    /// <summary>
    /// Stores the ball count at the start of the shot so the end of the shot can tell whether a
    /// ball was gained.
    /// </summary>
    private void HandleShotInProgressStateChange()
    {
        _ballCountAtStartOfShot = Managers.boardManager.ballCount;
    }
    /// <summary>
    /// A shot is counted only if the ball count did not rise. The average divides total reds hit by
    /// at least 1 to avoid division by zero; for example, 12 reds over 4 counted shots gives 3.0,
    /// and 5 reds over 0 counted shots gives 5.0.
    /// </summary>
    private void HandleShotCompleteStateChange()
    {
        if(Managers.boardManager.ballCount <= _ballCountAtStartOfShot)
        {
            _effectiveShotCount++;
        }
        
        int totalRedPegsHit = Managers.objectivesManager.GetPrimaryObjective().GetCurrentValue();
        _averageRedPegsPerShot = (float)totalRedPegsHit / (float)Math.Max(1, _effectiveShotCount);
        telemetry_averageRedPegsPerShot = _averageRedPegsPerShot;
    }
    /// <summary>
    /// Chooses the refill work. The very first refill always shuffles. Later ones shuffle or tween
    /// back only when pegs are pending, and with nothing to do the board is told the refill is
    /// complete after 0.1 seconds. Each path ends with exactly one PegRefillComplete call, made by
    /// a coroutine or by the delayed invoke.
    /// </summary>
    private void HandleRefillPegsStateChange()
    {
        bool noWork = false;
        if(_firstStateChange)
        {
            // The shuffle coroutine runs up to its first yield before this call returns; the flag
            // below is cleared before RefillObstacles is reached inside it, because the coroutine
            // waits on timers first.
            DoShuffleMoment();
			
			_firstStateChange = false;
		}
        else if (_pegsToRefill.Count > 0)
        {
            if(shufflePegsEveryShot)
            {
                DoShuffleMoment();
            }
            else
            {
                RefillPegs(true);
                // The coroutine waits until every refill tween started by RefillPegs has finished
                // before signalling completion.
                StartCoroutine(DoDelayThenCompleteRefill());
            }
        }
        else
        {
            noWork = true;
        }

        if(noWork)
        {
            this.InvokeAsync(0.1f, Managers.boardManager.PegRefillComplete);
        }

        // Sends the counts from the latest randomize pass; when there was no work they still hold
        // values from an earlier pass.
        MetricsManager.SendPELBERIXCustomEvents("2653", telemetry_addFullArmorCount.ToString(), telemetry_addRedPegsCount.ToString()
        , telemetry_averageRedPegsPerShot.ToString(), telemetry_addGoopCount.ToString(), telemetry_addOtherArmorCount.ToString(), string.Empty, false);
    }
    /// <summary>
    /// Finds the settings entry for an armor type. If there is none, it appends a default entry
    /// with min and max of 0, so later calls return that same object and counts kept on it persist.
    /// </summary>
    private ArmorParameters GetArmorParametersForType(Peg.ArmorType armorType)
    {
        int armorSettingsCount = armorSettings.Count;
        for (int i = 0; i < armorSettingsCount; i++)
        {
            if(armorSettings[i].armorType == armorType)
            {
                return armorSettings[i];
            }
        }

        ArmorParameters cached = new ArmorParameters();
        cached.armorType = armorType;
        armorSettings.Add(cached);
        return cached;
    }
    /// <summary>
    /// Brings back the queued pegs: removed ones tween in and are re-registered with the peg
    /// manager, while ones still on the board only have their touched state reset. With shuffling
    /// and randomize both set, every peg left on the board is wiped to a plain type with no armor
    /// and randomized together. The red and armored-red counts are recorded first so that the reds
    /// and their armor can be restored. Otherwise only the queued pegs are randomized. The queue is
    /// cleared at the end, so a second call in the same shuffle finds it empty.
    /// </summary>
    private void RefillPegs(bool randomize)
    {
        // Prunes destroyed obstacles before any spawn or reposition uses the list.
        CheckForDeadObstacles();

        PegManager pegManager = Managers.pegManager;
        // Reset on every call and counted again only in the shuffle branch, so the floor it sets
        // in RandomizePegs is 0 on plain refills.
        _redPegsLastShot = 0;
        int numToRefill = _pegsToRefill.Count;
        for(int i = 0; i < numToRefill; i++)
        {
            Peg peg = _pegsToRefill[i];
            SetupPegToRefill(peg);
            if(peg.IsRemoved)
            {
                pegManager.NotifyPegAdded(peg);
            }
        }

        List<Peg> pegListToRandomize = null;
        if(shufflePegsEveryShot && randomize)
        {
            _pegsToRandomize.Clear();

            List<Peg> allPegsAndBricks = pegManager.allPegsAndBricks;
            int allPegsAndBricksCount = allPegsAndBricks.Count;
            for(int i = 0; i < allPegsAndBricksCount; i++)
            {
                Peg peg = allPegsAndBricks[i];
                if(!peg.IsRemoved)
                {
                    if(peg.type == Peg.Type.Red)
                    {
                        _redPegsLastShot++;

                        if(peg.IsArmored)
                        {
                            // Counts armored reds per armor type before the armor is stripped
                            // below, so that RandomizePegs can give the same number of new reds
                            // that armor type.
                            ArmorParameters cached = GetArmorParametersForType(peg.GetArmorType());
                            cached.currentRedArmorCount++;
                        }
                    }
                    peg.type = Peg.Type.Default;
                    peg.SetArmored(Peg.ArmorType.None, false);
                
                    _pegsToRandomize.Add(peg);
                }
            }

            pegListToRandomize = _pegsToRandomize;
        }
        else
        {
            pegListToRandomize = _pegsToRefill;
        }

        if(randomize)
        {
            RandomizeBoard(pegListToRandomize, true);
        }

        // Lets the peg manager rebuild its lists after the type and armor changes made above.
        pegManager.ResetPegLists();
        _pegsToRefill.Clear();
    }
    /// <summary>
    /// Polls once per frame until every refill tween started by RefillPegs has reported back
    /// through OnRefillTweenComplete.
    /// </summary>
    IEnumerator DoDelayThenCompleteRefill()
    {
        while(_refillTweens.Count > 0)
        {
            yield return null;
        }

        Managers.boardManager.PegRefillComplete();
    }
    /// <summary>
    /// Rebuilds the obstacle list without destroyed objects, which compare equal to null under
    /// Unity's overloaded equality.
    /// </summary>
    private void CheckForDeadObstacles()
    {
        List<GameObject> replacementList = new List<GameObject>();
        int count = _obstacles.Count;
        for(int i = 0; i < count; i++)
        {
            GameObject obstacle = _obstacles[i];
            if(obstacle != null)
            {
                replacementList.Add(obstacle);
            }
        }

        _obstacles = replacementList;
    }
    /// <summary>
    /// Reactivates the peg object; a peg flagged as removed also gets the drop-in tween, while a
    /// peg still on the board is only reset.
    /// </summary>
    private void SetupPegToRefill(Peg peg)
    {
        GameObject pegObject = peg.gameObject;
        pegObject.SetActive(true);

        if(peg.IsRemoved)
        {
            SetupRefillTween(pegObject);
        }
        else
        {
            peg.ResetTouchedState();
        }
    }
    /// <summary>
    /// Takes the last pooled target, which is a cheap removal from the end, or creates one if the
    /// pool is empty. The start delay is min plus Random.value times the range; for example, min
    /// 0.1 and max 0.5 with Random.value 0.5 give 0.3 seconds. Dictionary.Add throws if the same
    /// object is already tweening.
    /// </summary>
    private void SetupRefillTween(GameObject refillObject)
    {
        CuratedRandomnessRefillTarget refillTarget = null;

        int refillTargetCount = _refillTargets.Count;
        if (refillTargetCount > 0)
        {
            refillTarget = _refillTargets[refillTargetCount - 1];
            _refillTargets.RemoveAt(refillTargetCount - 1);
        }
        else
        {
            refillTarget = CreateRefillTarget();
        }

        float delay = newPegTweenDelayMin + Random.value * _tweenDelayRange;
        refillTarget.DoRefillObjectTween(refillObject, new Vector3(0f, newPegStartOffsetY, 0f), newPegTweenTime, delay);

        _refillTweens.Add(refillObject, refillTarget);
    }
    /// <summary>
    /// Colours come first so that armor is placed on pegs that already have their new types.
    /// </summary>
    public void RandomizeBoard(List<Peg> pegList, bool applyRandomness)
    {
        RandomizePegs(pegList, applyRandomness);
        RandomizeArmor(pegList);
    }
    /// <summary>
    /// Works out how many reds and greens to colour in the list, updates the red count and
    /// re-armors reds. Without randomness, the max counts are used as they are.
    /// </summary>
    private void RandomizePegs(List<Peg> pegList, bool applyRandomness)
    {
        PegManager pegManager = Managers.pegManager;
        int count = pegList.Count;
        int numRedPegs = maxRedPegs;
        int numGreenPegs = maxGreenPegs;

        //Telemetry
        telemetry_addRedPegsCount = numRedPegs;      
        
        if(applyRandomness)
        {
            // Random.Range with int arguments excludes its upper bound, hence the +1 to make the
            // max reachable.
            numRedPegs = Random.Range(minRedPegs, maxRedPegs + 1);
            telemetry_addRedPegsCount = numRedPegs;      

            LevelObjective primaryObjective = Managers.objectivesManager.GetPrimaryObjective();
            int numRedPegsCompleted = primaryObjective.GetCurrentValue();
            int goalValue = primaryObjective.GetGoalValue();
            // Example: goal 25, reserve 5, 10 completed: since 10 < 20 the target becomes 20, so
            // at most 10 more reds. With 22 completed the full goal of 25 stands, so at most 3.
            // The result is then raised to at least _redPegsLastShot, so a shuffle never shows
            // fewer reds than were on the board before it.
            if(numRedPegsCompleted < goalValue - reserveRedPegs)
            {
                goalValue = goalValue - reserveRedPegs;
            }
            numRedPegs = Math.Max(_redPegsLastShot, Math.Min(goalValue - numRedPegsCompleted, numRedPegs));

            numGreenPegs = Random.Range(minGreenPegs, maxGreenPegs + 1);
        }

        // On plain refills the board keeps its earlier reds, so new reds are cut to keep the total
        // at or under maxRedPegs. For example, 4 on the board with 6 rolled and a max of 8 gives
        // an excess of 2, leaving 4.
        if(!shufflePegsEveryShot && _redPegCount > 0)
        {
            int excess = Math.Max(0, _redPegCount + numRedPegs - maxRedPegs);
            numRedPegs = Math.Max(0, numRedPegs - excess);
        }

        if(numRedPegs > 0)
        {
            pegManager.ColorRandomPegs(pegList, Peg.Type.Red, numRedPegs, 0f);
        }
        if(numGreenPegs > 0)
        {
            pegManager.ColorRandomPegs(pegList, Peg.Type.Green, numGreenPegs, 0f);
        }

        // Without shuffle the list holds only the refilled pegs: the count goes on from the pegs left on the board.
        if(shufflePegsEveryShot)
        {
            _redPegCount = 0;
            _greenPegCount = 0;
        }

        // Counts reds across the whole list after colouring; each peg is counted whatever its type
        // was before.
        for(int i = 0; i < count; i++)
        {
            if(pegList[i].type == Peg.Type.Red)
            {
                _redPegCount++;
            }
        }

        // Hands out the armored-red counts gathered in RefillPegs: each armor type covers that
        // many red pegs in the list that are not yet armored, working down its counter.
        int armorParametersCount = armorSettings.Count;
        for(int j = 0; j < armorParametersCount; j++)
        {
            ArmorParameters armorParameters = armorSettings[j];

            for(int i = 0; i < count; i++)
            {
                Peg peg = pegList[i];
                if(peg.type == Peg.Type.Red)
                {
                    if(armorParameters.currentRedArmorCount > 0 && !peg.IsArmored)
                    {
                        peg.SetArmored(armorParameters.armorType, false);
                        armorParameters.currentRedArmorCount--;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Chooses how many obstacles to add. The target is rolled between the larger of the minimum
    /// and the current count, and the maximum. On the first fill every missing one is spawned;
    /// later, each open slot spawns with obstacleSpawnChance. Example: min 1, max 4 and 2 present
    /// roll in 2..4; a roll of 4 leaves 2 slots, each tested with the chance.
    /// </summary>
    private void RefillObstacles()
    {
        int currentObstacleCount = Math.Max(minObstacles, _obstacles.Count);
        // If the minimum was raised above maxObstacles, for example through an A/B variable, this
        // range can be empty; UnityEngine.Random.Range then returns its lower bound.
        int desiredObstacleCount = Random.Range(currentObstacleCount, maxObstacles + 1);

        int numToSpawn = 0;

        //If this is the first state change, 100% spawn all obstacles
        if(_firstStateChange)
        {
            numToSpawn = desiredObstacleCount;
        }
        else
        {
            int numSlotsAvailable = desiredObstacleCount - _obstacles.Count;
            int clampedSlotsAvailable = Math.Max(0, numSlotsAvailable);
            for(int i = 0; i < clampedSlotsAvailable; i++)
            {
                if(Random.value < obstacleSpawnChance)
                {
                    numToSpawn++;
                }
            }
        }

        for(int i = 0; i < numToSpawn; i++)
        {
            SpawnObstacle();
        }
    }
    /// <summary>
    /// Spawns one random prefab on a random spawn point with no children, then tweens it in through
    /// a pooled refill target. When every point is occupied it does nothing, so fewer than the
    /// requested number may appear.
    /// </summary>
    private void SpawnObstacle()
    {
        List<Transform> availableSpawnPoints = new List<Transform>();
        int count = _spawnPoints.Count;
        for(int i = 0; i < count; i++)
        {
            Transform spawnPoint = _spawnPoints[i];
            if(spawnPoint.childCount <= 0)
            {
                availableSpawnPoints.Add(spawnPoint);
            }
        }
        if(availableSpawnPoints.Count > 0)
        {
            int prefabIndex = Random.Range(0, obstaclePrefabs.Length);
            GameObject prefab = obstaclePrefabs[prefabIndex];

            GameObject instance = (GameObject)GameObject.Instantiate(prefab);
            _obstacles.Add(instance);

            ConnectToRandomSpawnPoint(instance, availableSpawnPoints);

            SetupRefillTween(instance);
        }
    }
    /// <summary>
    /// Reparents the object to a random point in the list with an identity local transform, then
    /// calls MarkDirty on the first PegglePhysicsComponent in its children, if any. It returns the
    /// chosen index so the caller can remove that point from its list.
    /// </summary>
    private int ConnectToRandomSpawnPoint(GameObject instance, List<Transform> spawnPoints)
    {
        Transform instanceTransform = instance.transform;

        int randomIndex = Random.Range(0, spawnPoints.Count);
        Transform spawnPoint = spawnPoints[randomIndex];
        instanceTransform.parent = spawnPoint;
        instanceTransform.localPosition = Vector3.zero;
        instanceTransform.localRotation = Quaternion.identity;
        instanceTransform.localScale = Vector3.one;

        PegglePhysicsComponent physicsComponent = instance.GetComponentInChildren<PegglePhysicsComponent>();
        if(physicsComponent != null)
        {
            physicsComponent.MarkDirty();
        }

        return randomIndex;
    }
    /// <summary>
    /// Moves each obstacle to a distinct spawn point by drawing from a copy of all points and
    /// removing each pick. This assumes there are no more obstacles than points, which the clamp in
    /// Awake sets up.
    /// </summary>
    private void RandomizeObstacles()
    {
        int obstaclesCount = _obstacles.Count;
        if(obstaclesCount > 0)
        {
            List<Transform> spawnPointsBag = new List<Transform>(_spawnPoints);
            for(int i = 0; i < obstaclesCount; i++)
            {
                int spawnPointIndex = ConnectToRandomSpawnPoint(_obstacles[i], spawnPointsBag);
                spawnPointsBag.RemoveAt(spawnPointIndex);
            }
        }
    }
    /// <summary>
    /// For each armor type, rolls a count between min and max, then cuts it so that pegs already
    /// holding that type plus the new ones stay at or under the max. For example, min 1, max 3, a
    /// roll of 2 with 2 already armored gives an excess of 1, so 1 is added. Pegs are drawn without
    /// replacement from the peg manager's randomizable subset of the list, and no more are armored
    /// than that subset holds.
    /// </summary>
    private void RandomizeArmor(List<Peg> pegList)
    {
        PegManager pegManager = Managers.pegManager;
        telemetry_addGoopCount = 0;
        telemetry_addFullArmorCount = 0;
        telemetry_addOtherArmorCount = 0;

        int armorParametersCount = armorSettings.Count;
        for (int j = 0; j < armorParametersCount; j++)
        {
            ArmorParameters armorParameters = armorSettings[j];

            int armorCount = Random.Range(armorParameters.minCount, armorParameters.maxCount + 1);

            int currentArmorCount = 0;
            int pegListCount = pegList.Count;
            for(int i = 0; i < pegListCount; i++)
            {
                Peg peg = pegList[i];
                if(peg.GetArmorType() == armorParameters.armorType)
                {
                    currentArmorCount++;
                }
            }

            int excess = Math.Max(0, currentArmorCount + armorCount - armorParameters.maxCount);
            armorCount = Math.Max(0, armorCount - excess);

            if(armorCount > 0)
            {
                List<Peg> pegsToArmor = pegManager.FindRandomizablePegs(pegList, true);
                int pegsToArmorCount = pegsToArmor.Count;
                armorCount = Math.Min(armorCount, pegsToArmorCount);
                for(int i = 0; i < armorCount; i++)
                {
                    int pegIndex = Random.Range(0, pegsToArmorCount);
                    Peg peg = pegsToArmor[pegIndex];
                    peg.SetArmored(armorParameters.armorType, false);
                    pegsToArmor.RemoveAt(pegIndex);
                    pegsToArmorCount--;
                }
            }

            // The telemetry receives the count actually applied after capping, or 0 when nothing
            // was added.
            switch (armorParameters.armorType)
            {
                case Peg.ArmorType.Goop:
                    telemetry_addGoopCount += armorCount;
                    break;
                case Peg.ArmorType.FullArmor:
                    telemetry_addFullArmorCount += armorCount;
                    break;
                default:
                    telemetry_addOtherArmorCount += armorCount;
                    break;
            }
        }
    }
    /// <summary>
    /// Called when a pooled target finishes its tween: it drops the object from the waiting set,
    /// which may release a polling coroutine, and returns the target to the pool under the inactive
    /// holder.
    /// </summary>
    public void OnRefillTweenComplete(GameObject refillObject, CuratedRandomnessRefillTarget refillTarget)
    {
        _refillTweens.Remove(refillObject);

        _refillTargets.Add(refillTarget);
        refillTarget.transform.parent = _refillTargetsBucketTransform;
    }
    /// <summary>
    /// Adjusts the red and green counts and queues the peg for refill if it can be refilled; a
    /// touch is handled the same way as a removal.
    /// </summary>
    private void OnPegRemoved(Peg peg)
    {
        // A peg already waiting for its refill (touched this shot) was counted off then.
        if(peg == _currentPlaceholderPeg || _pegsToRefill.Contains(peg))
        {
            return;
        }

        switch(peg.type)
        {
            case Peg.Type.Red:
                _redPegCount--;
                break;
            case Peg.Type.Green:
                _greenPegCount--;
                break;
        }

        if(peg.canRefill && !_pegsToRefill.Contains(peg))
        {
            _pegsToRefill.Add(peg);
        }
    }
    /// <summary>
    /// A touch queues the peg at once, so the later removal of the same peg returns early and the
    /// peg is not counted twice.
    /// </summary>
    private void OnPegTouched(Peg peg, PhysShape toucher)
    {
        OnPegRemoved(peg);
    }

    public string GetABTestResourceID()
    {
        return null;
    }
    /// <summary>
    /// Ensures goop and full-armor entries exist before any key is applied, so their min and max
    /// keys always have an entry to write. Each armor value is copied into a local, converted, then
    /// written back to the entry. A value left unchanged by TryConvertValueAbsolute keeps its
    /// current value.
    /// </summary>
    public void ApplyABTestVariables(Dictionary<string, string> variables)
    {
        ArmorParameters goopParameters = GetArmorParametersForType(Peg.ArmorType.Goop);
        ArmorParameters fullArmorParameters = GetArmorParametersForType(Peg.ArmorType.FullArmor);

        foreach(string key in variables.Keys)
        {
            string value = variables[key];

            switch(key)
            {
                case ABTestVariableMaxObjectiveCount:
                    ABTestManager.TryConvertValueAbsolute(value, ref maxRedPegs, 1);
                    break;
                case ABTestVariableMinObjectiveCount:
                    ABTestManager.TryConvertValueAbsolute(value, ref minRedPegs, 1);
                    break;
                case ABTestVariableReserveObjectiveCount:
                    ABTestManager.TryConvertValueAbsolute(value, ref reserveRedPegs, 0);
                    break;
                case ABTestVariableShuffle:
                    ABTestManager.TryConvertValueAbsolute(value, ref shufflePegsEveryShot);
                    break;
                case ABTestVariableMaxObstacleCount:
                    ABTestManager.TryConvertValueAbsolute(value, ref maxObstacles, 0);
                    break;
                case ABTestVariableMinObstacleCount:
                    ABTestManager.TryConvertValueAbsolute(value, ref minObstacles, 0);
                    break;
                case ABTestVariableMaxGoopCount:
                    int maxGoopCount = goopParameters.maxCount;
                    ABTestManager.TryConvertValueAbsolute(value, ref maxGoopCount, 0);
                    goopParameters.maxCount = maxGoopCount;
                    break;
                case ABTestVariableMinGoopCount:
                    int minGoopCount = goopParameters.minCount;
                    ABTestManager.TryConvertValueAbsolute(value, ref minGoopCount, 0);
                    goopParameters.minCount = minGoopCount;
                    break;
                case ABTestVariableMaxFullArmorCount:
                    int maxFullArmorCount = fullArmorParameters.maxCount;
                    ABTestManager.TryConvertValueAbsolute(value, ref maxFullArmorCount, 0);
                    fullArmorParameters.maxCount = maxFullArmorCount;
                    break;
                case ABTestVariableMinFullArmorCount:
                    int minFullArmorCount = fullArmorParameters.minCount;
                    ABTestManager.TryConvertValueAbsolute(value, ref minFullArmorCount, 0);
                    fullArmorParameters.minCount = minFullArmorCount;
                    break;
                case ABTestVariableMaxGreenPegCount:
                    ABTestManager.TryConvertValueAbsolute(value, ref maxGreenPegs, 0);
                    break;
                case ABTestVariableMinGreenPegCount:
                    ABTestManager.TryConvertValueAbsolute(value, ref minGreenPegs, 0);
                    break;
            }
        }
    }

    /// <summary>
    /// The full shuffle sequence: settle pending refills, show the text, shake while recolouring
    /// several times, refresh obstacles, then drop some blue pegs and obstacles. The board is told
    /// the refill is complete only after every drop tween has finished.
    /// </summary>
    private void DoShuffleMoment()
    {
        StartCoroutine(DoShuffleMomentCoroutine());
    }
    IEnumerator DoShuffleMomentCoroutine()
    {
        // Brings back queued pegs without recolouring them so that the board is complete before
        // the shuffle starts.
        RefillPegs(false);

        // Snapshot taken before new obstacles spawn, so only obstacles already present can be
        // dropped this time.
        List<GameObject> prevObstacles = new List<GameObject>(_obstacles);
        while(_refillTweens.Count > 0)
        {
            yield return null;
        }

        Managers.soundManager.CuratedRandomnessDisplayText();

        float halfDisplayTime = DoTextPunch();
        yield return new WaitForSeconds(halfDisplayTime);

        DoCameraShake();

        // Example: shake time 1.5 with 3 shifts gives 0.5 seconds between recolour passes; a shift
        // setting of 0 or less runs a single pass over the whole shake.
        float numShifts = Math.Max(1, shuffleShifts);
        float timePerShift = (shuffleShakeTime / numShifts);

        for(int i = 0; i < numShifts; i++)
        {
            RefillPegs(true);
            Managers.soundManager.CuratedRandomnessShufflePegs();
            yield return new WaitForSeconds(timePerShift);
        }

        // By now _firstStateChange is false, so open slots fill only with obstacleSpawnChance; the
        // loop below waits for their tweens before obstacles are repositioned.
        RefillObstacles();
        while(_refillTweens.Count > 0)
        {
            yield return null;
        }

        RandomizeObstacles();
        DropRandomBluePegs();
        DropRandomObstacles(prevObstacles);

        Managers.soundManager.CuratedRandomnessDropPegs();

        // Each drop completion callback removes its entry, so this loop ends once every peg and
        // obstacle that started falling has landed.
        while(_droppedPegs.Count > 0 || _droppedObstacles.Count > 0)
        {
            yield return null;
        }

        Managers.boardManager.PegRefillComplete();
    }
    /// <summary>
    /// Shakes the main camera for the same time as the recolour passes take, so the shake and the
    /// shifts end together.
    /// </summary>
    private void DoCameraShake()
    {
        GameObject mainCamObject = Camera.main.gameObject;
        Hashtable shakeArgs = new Hashtable();
        shakeArgs.Add("amount", shuffleShakeAmount);
        shakeArgs.Add("time", shuffleShakeTime);
        iTween.ShakePosition(mainCamObject, shakeArgs);
    }
    /// <summary>
    /// Shows the shuffle text for the score display time, fading it over the second half, and
    /// returns that half. For example, a display time of 2 shows the text for 2 seconds, starts the
    /// fade at 1 second and makes the caller wait 1 second. The wait is returned even when no text
    /// is shown.
    /// </summary>
    private float DoTextPunch()
    {
        float duration = Managers.objectRegistry.scoreUI.scoreDisplayTime;
        float halfDisplayTime = duration * 0.5f;

        //Don't show the text display on the last ball only mode
        if(Managers.boardManager.ballCount > 3)
        {
            string text = SharedManagers.localizationManager.GetLocalizedString(ShuffleTimeStringID, null);
            Vector3 position = shuffleTextPosition;
            GameTextController gameText = Managers.gameTextManager.ActivateGameText(text, position, duration, ObjectPoolManager.PoolType.GameText_LastBall);
            gameText.SetPositionTween(position, position + Vector3.up, 1f);
            gameText.SetScaleTween(30f, gameText.initialScale, 4f);
            this.InvokeAsync(halfDisplayTime, delegate()
            {
                gameText.SetFadeOut(halfDisplayTime);
            });
        }

        return halfDisplayTime;
    }
    /// <summary>
    /// Shows the number of reds still needed, goal minus current, in place of the {COUNT} token,
    /// for twice the score display time. The text is skipped when the primary objective is not a
    /// RedPegObjective, because the as-cast then gives null.
    /// </summary>
    private void DoRemainingPegsTextPunch()
    {
        float duration = Managers.objectRegistry.scoreUI.scoreDisplayTime * 2f;
        float halfDisplayTime = duration * 0.5f;

        RedPegObjective primaryObjective = Managers.objectivesManager.GetPrimaryObjective() as RedPegObjective;
        if(primaryObjective)
        {
            int numRemaining = primaryObjective.GetGoalValue() - primaryObjective.GetCurrentValue();

            Dictionary<string, string> replacementTokens = new Dictionary<string, string>();
            replacementTokens.Add("{COUNT}", numRemaining.ToString());
            string text = SharedManagers.localizationManager.GetLocalizedString(PegsLeftStringID, replacementTokens);
            Vector3 position = Managers.boardManager.gameTextPosition;
            GameTextController gameText = Managers.gameTextManager.ActivateGameText(text, position, duration, ObjectPoolManager.PoolType.GameText_LastBall);
            gameText.SetPositionTween(position, position + Vector3.up, 1f);
            gameText.SetScaleTween(30f, gameText.initialScale, 4f);
            this.InvokeAsync(halfDisplayTime, delegate()
            {
                gameText.SetFadeOut(halfDisplayTime);
            });
        }
    }
    /// <summary>
    /// Drops a random number of pegs from the peg manager's default list, capped at that list's
    /// size. Picks come from a copy and are removed as they are taken, so no peg is dropped twice.
    /// </summary>
    private void DropRandomBluePegs()
    {
        List<Peg> defaultSettablePegsAndBricks = new List<Peg>(Managers.pegManager.defaultPegsAndBricks);
        int dropCount = Math.Min(defaultSettablePegsAndBricks.Count, Random.Range(shuffleMinDropPegs, shuffleMaxDropPegs + 1));
        for(int i = 0; i < dropCount; i++)
        {
            int pegIndex = Random.Range(0, defaultSettablePegsAndBricks.Count);
            Peg pegToDrop = defaultSettablePegsAndBricks[pegIndex];
            DropPeg(pegToDrop);
            defaultSettablePegsAndBricks.RemoveAt(pegIndex);
        }
    }
    /// <summary>
    /// Records the peg's parent and local transform so it can be restored once it has fallen, then
    /// reparents the peg to the level objects. An effect is attached and the peg is tweened to the
    /// target Y after a random delay. iTween sends OnDroppedPegComplete to this object with the
    /// peg. Dictionary.Add throws if the peg is already falling.
    /// </summary>
    private void DropPeg(Peg peg)
    {
        Transform pegTransform = peg.transform;

        DroppedPegInfo droppedMonitorInfo = new DroppedPegInfo();
        droppedMonitorInfo.parent = pegTransform.parent;
        droppedMonitorInfo.position = pegTransform.localPosition;
        droppedMonitorInfo.rotation = pegTransform.localRotation;
        droppedMonitorInfo.scale = pegTransform.localScale;
        _droppedPegs.Add(peg, droppedMonitorInfo);
        pegTransform.parent = Managers.objectRegistry.levelObjectsTransform;

        float delay = newPegTweenDelayMin + Random.value * _tweenDelayRange;

        GameObject particle = Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.PegDropEffect, pegTransform.position, null, pegTransform);
        _particleFXList.Add(peg, particle);

        Hashtable parameters = new Hashtable();
        parameters.Add("y", shuffleDropPegsTargetY);
        parameters.Add("time", shuffleDropPegsTime);
        parameters.Add("delay", delay);
        parameters.Add("easetype", shuffleDropPegsEaseType);
        parameters.Add("oncomplete", "OnDroppedPegComplete");
        parameters.Add("oncompletetarget", gameObject);
        parameters.Add("oncompleteparams", peg);

        iTween.MoveTo(peg.gameObject, parameters);
    }
    /// <summary>
    /// Removes the fallen peg through the peg manager, puts it back at its recorded place and
    /// returns the effect to its pool. The _droppedPegs entry is removed last, which is what
    /// releases the shuffle coroutine.
    /// </summary>
    private void OnDroppedPegComplete(Peg peg)
    {
        Managers.pegManager.RemovePeg(peg);
        DroppedPegInfo info = _droppedPegs[peg];

        Transform pegTransform = peg.transform;
        pegTransform.parent = info.parent;
        pegTransform.localPosition = info.position;
        pegTransform.localRotation = info.rotation;
        pegTransform.localScale = info.scale;

        GameObject particle = _particleFXList[peg];
        _particleFXList.Remove(peg);
        // The effect is returned to the pool only if it still exists.
        if(particle != null && particle.transform != null)
        {
            particle.transform.parent = null;
            Managers.objectPoolManager.PutObject(ObjectPoolManager.PoolType.PegDropEffect, particle);
        }

        _droppedPegs.Remove(peg);
    }
    /// <summary>
    /// Tests each obstacle from the snapshot once against obstacleDropChance; for example, with
    /// 0.25 about one in four are dropped.
    /// </summary>
    private void DropRandomObstacles(List<GameObject> validObstacles)
    {
        int count = validObstacles.Count;
        for(int i = 0; i < count; i++)
        {
            if(Random.value < obstacleDropChance)
            {
                DropObstacle(validObstacles[i]);
            }
        }
    }
    /// <summary>
    /// Detaches the obstacle from its spawn point, which frees that point for later spawns, and
    /// tweens it down like a dropped peg, with the callback going to OnDroppedObstacleComplete.
    /// </summary>
    private void DropObstacle(GameObject obstacle)
    {
        _droppedObstacles.Add(obstacle);
        obstacle.transform.parent = Managers.objectRegistry.levelObjectsTransform;

        float delay = newPegTweenDelayMin + Random.value * _tweenDelayRange;

        Hashtable parameters = new Hashtable();
        parameters.Add("y", shuffleDropPegsTargetY);
        parameters.Add("time", shuffleDropPegsTime);
        parameters.Add("delay", delay);
        parameters.Add("easetype", shuffleDropPegsEaseType);
        parameters.Add("oncomplete", "OnDroppedObstacleComplete");
        parameters.Add("oncompletetarget", gameObject);
        parameters.Add("oncompleteparams", obstacle);

        iTween.MoveTo(obstacle, parameters);
    }
    /// <summary>
    /// Destroys the obstacle and removes it from both lists, so it is never repositioned again and
    /// the shuffle coroutine's wait can end.
    /// </summary>
    private void OnDroppedObstacleComplete(GameObject obstacle)
    {
        Destroy(obstacle);
        _droppedObstacles.Remove(obstacle);
        _obstacles.Remove(obstacle);
    }
}

/// <summary>
/// Holds a dropped peg's parent and local position, rotation and scale so they can be restored
/// after its fall.
/// </summary>
public class DroppedPegInfo
{
    public Transform parent;
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;
}

/// <summary>
/// Serializable so that the armorSettings list can be stored and edited on the component; the
/// run-time counter below is left out of serialization.
/// </summary>
[Serializable]
public class ArmorParameters
{
    // The armor type of the peg
    public Peg.ArmorType armorType;

    // The minimum count of the peg type on screen at one time
    public int minCount;
    // The maximum count of the peg type on screen at one time
    public int maxCount;

    // The current count of how many red pegs I have
    // placed with this armor type during a shuffle, which
    // is needed because individual pegs don't know what
    // their armor type is, only whether they are armored
    // NonSerialized means it will NOT show in the inspector
    [NonSerialized]
    public int currentRedArmorCount;
}
