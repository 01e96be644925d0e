using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Random = UnityEngine.Random;

/// <summary>
/// Tracks every destructible peg and brick in the scene, sorted into lists by tag, type, armor and
/// group, and colors them when the board is revealed. Indestructible bricks go only in their own
/// list, so they are never counted, colored or crumbled.
/// </summary>
public class PegManager : PeggleSerializableManager, ABTestable {
	public delegate void PegEvent(Peg peg);

	public delegate void PegTouchedEvent(Peg peg, PhysShape toucher);

	private const string ABTestVariableGreenPegCount = "green_peg_count";
	private const int MinGreenPegCount = 0;

	public int maxRandomSeed = 100;

	public int redPegsCount;
	public float minDistanceBetweenRedPegs;
	public int greenPegsCount;
	public float minDistanceBetweenGreenPegs;
	public int purplePegsCount;
	public int armoredPegsCount;
	public float crumbleDelay;
	public float preCrumbleDelay;
	public float postCrumbleDelay;
	public GameObject bonusPegStarPrefab;
	public PegGroupParams AGroupParameters;
	public PegGroupParams BGroupParameters;
	public PegGroupParams CGroupParameters;
	public PegGroupParams DGroupParameters;
	private List<PegGroupParams> _pegGroupParams;

	private List<Peg> _touchedPegs = new List<Peg>();
	private List<Peg> _indestructibleBricks = new List<Peg>();
	private List<Peg> _allPegsAndBricks = new List<Peg>();
	private List<Peg> _pegs = new List<Peg>();
	private List<Peg> _bricks = new List<Peg>();
	private List<Peg> _redPegs = new List<Peg>();
	private List<Peg> _defaultPegs = new List<Peg>();
	private List<Peg> _purplePegs = new List<Peg>();
	private List<Peg> _armoredPegs = new List<Peg>();
	private int _pegsTouchedThisShot;
	private int _pegsAtBeginningOfShot;
	private int _redPegsTouched;
	private int _redPegsTouchedThisShot;
	private int _actualRedPegsCount;
	private List<List<Peg>> _groupedPegs;

	private bool _armoredPegTouched;

	private bool _selectPurplePegsNextShot;
	private bool _randomizedPegs;

	private GameObject _bonusPegStar;

	[HideInInspector]
	public Func<Peg, float> greenPegWeightFunction = defaultWeightFunction;

	[HideInInspector]
	public Func<Peg, float> orangePegWeightFunction = defaultWeightFunction;

	[HideInInspector]
	public Func<Peg, float> purplePegWeightFunction = defaultWeightFunction;

	private bool _suppressPegSound;

	/// <summary>Returns the number of red pegs that were on the board when it was first activated.
	/// Note that if curatedRandomnessManager.refillPegs is false, this is the actual number of red pegs on the board.
	/// </summary>
	public int actualInitialRedPegsCount {
		get {
			return _actualRedPegsCount;
		}
	}

	public List<Peg> allPegsAndBricks {
		get {
			return _allPegsAndBricks;
		}
	}

	public event PegEvent OnPegRemoved;

	public event PegTouchedEvent OnPegTouched;

	public event Action<List<Peg>, Peg.Type> OnPegsColored;

	public event Action OnCrumbleComplete;

	public List<Peg> redPegsAndBricks {
		get {
			return _redPegs;
		}
	}

	public List<Peg> defaultPegsAndBricks {
		get {
			return _defaultPegs;
		}
	}

	public List<Peg> pegs {
		get {
			return _pegs;
		}
	}

	public List<Peg> bricks {
		get {
			return _bricks;
		}
	}

	public List<Peg> armoredPegsAndBricks {
		get {
			return _armoredPegs;
		}
	}

	private static Func<Peg, float> defaultWeightFunction = (peg) => {
		return 1;
	};

	public int pegsTouchedThisShot {
		get {
			return _pegsTouchedThisShot;
		}
	}

	public int redPegsTouchedThisShot {
		get {
			return _redPegsTouchedThisShot;
		}
	}

	public bool armoredPegTouched {
		get {
			return _armoredPegTouched;
		}
	}

	public override SerializableManagerType serializableType {
		get {
			return SerializableManagerType.PegManager;
		}
	}

	protected override void Awake() {
		base.Awake();

		AGroupParameters.Init();
		BGroupParameters.Init();
		CGroupParameters.Init();
		DGroupParameters.Init();
		// Groups are indexed as (int)pegGroup - 1, so this relies on none being value 0 and the
		// groups following it in order. The four Add calls below must match that order.
		int numberOfGroups = Enum.GetNames(typeof(Peg.PegGroup)).Length - 1;	// -1 because Peg.PegGroup.none
		_pegGroupParams = new List<PegGroupParams>(numberOfGroups);
		_pegGroupParams.Add(AGroupParameters);
		_pegGroupParams.Add(BGroupParameters);
		_pegGroupParams.Add(CGroupParameters);
		_pegGroupParams.Add(DGroupParameters);

		_groupedPegs = new List<List<Peg>>(numberOfGroups);
		for (var i = 0; i < numberOfGroups; i++)
			_groupedPegs.Add(new List<Peg>());

		AddPegsAndBricks();
		// Subscribing after AddPegsAndBricks means the lists already hold the scene's pegs before
		// the first board event arrives.
		Managers.boardManager.OnBoardStart += OnBoardStart;
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
		Managers.serializationManager.OnBeforeStateSnapshotRestore += OnBeforeStateSnapshotRestore;
		Managers.serializationManager.OnStateSnapshotRestored += OnStateSnapshotRestored;
		SharedManagers.abTestManager.RegisterTestable(this);
	}

	private void OnDestroy() {
		SharedManagers.abTestManager.UnregisterTestable(this);
	}

	private void OnBoardStart() {
		if (Managers.curatedRandomnessManager.refillPegs)
			_actualRedPegsCount = redPegsCount;
	}

	private void OnBeforeStateSnapshotRestore() {
		// Reset saved purple pegs type to default. This is necessary to allow for proper restoration.
		var numberOfPegs = _purplePegs.Count;
		for (var i = 0; i < numberOfPegs; i++) {
			var peg = _purplePegs[i];
			if (peg != null)
				peg.type = Peg.Type.Default;
		}
		_purplePegs.Clear();
	}

	/// <summary>
	/// Deserialize must read in this same order: the base data first, then one Int32 for the red
	/// pegs touched.
	/// </summary>
	public override void Serialize(BinaryWriter writer) {
		base.Serialize(writer);

		writer.Write(_redPegsTouched);
	}

	public override void Deserialize(BinaryReader reader) {
		base.Deserialize(reader);

		_redPegsTouched = reader.ReadInt32();
	}

	private void OnStateSnapshotRestored() {
		// Rebuilds every list from the restored scene. Types come from the restored pegs, which is
		// why purple pegs were reset beforehand.
		_allPegsAndBricks.Clear();
		_pegs.Clear();
		_bricks.Clear();
		_redPegs.Clear();
		_defaultPegs.Clear();
		_purplePegs.Clear();
		_armoredPegs.Clear();
		for (var i = 0; i < _groupedPegs.Count; i++)
			_groupedPegs[i].Clear();

		AddPegsAndBricks();

		var numberOfPegs = _allPegsAndBricks.Count;
		var isInBonusFever = false;
		for (var i = 0; i < numberOfPegs; i++) {
			var peg = _allPegsAndBricks[i];
			switch (peg.type) {
			case Peg.Type.Red:
				_redPegs.Add(peg);
				break;
			case Peg.Type.Purple:
				_purplePegs.Add(peg);
				break;
			// A restored Bonus peg means fever was running when the snapshot was taken. The
			// minigame is then held off and any star is removed.
			case Peg.Type.Bonus:
				isInBonusFever = true;
				break;
			default:
				_defaultPegs.Add(peg);
				break;
			}
		}
		if (isInBonusFever) {
			Managers.minigameManager.SetShouldActivateMinigame(false);
			if (_bonusPegStar) {
				Destroy(_bonusPegStar);
				_bonusPegStar = null;
			}
		}

		// Keeps the next ReadyToShoot from reshuffling the purple pegs that were just restored.
		_selectPurplePegsNextShot = false;
	}

	private void AddPegsAndBricks() {
		var pegGOs = GameObject.FindGameObjectsWithTag("peg");
		AddPegs(pegGOs);

		var brickGOs = GameObject.FindGameObjectsWithTag("brick");
		AddPegs(brickGOs);
	}

	private void AddPegs(GameObject[] pegs) {
		foreach (var go in pegs) {
			var peg = go.GetComponent<Peg>();
			AddPeg(peg);
		}
	}

	private void AddPeg(Peg peg) {
		// Indestructible bricks return here and never enter _allPegsAndBricks or any group.
		if (peg.isIndestructible) {
			_indestructibleBricks.Add(peg);
			return;
		}

		_allPegsAndBricks.Add(peg);
		switch (peg.tag) {
		case "peg":
			_pegs.Add(peg);
			break;
		case "brick":
			_bricks.Add(peg);
			break;
		}

		if (peg.startArmored)
			_armoredPegs.Add(peg);

		// A removed refillable peg was only deactivated, so it gets re-added here.
		if (peg.IsRemoved)
			peg.OnPegReAdded();
		
		var groupNumber = ((int)peg.pegGroup) - 1;
		// Pegs in group none get -1 here and join no group.
		if (groupNumber >= 0)
			_groupedPegs[groupNumber].Add(peg);
	}

	/// <summary>
	/// Call this if a peg is added to the board after pegs were randomized.
	/// </summary>
	/// <param name="peg">Peg.</param>
	public void NotifyPegAdded(Peg peg) {
		// Bonus and Green pegs land in the default list here, the same as in the restore pass.
		AddPeg(peg);

		switch (peg.type) {
		case Peg.Type.Red:
			_redPegs.Add(peg);
			break;
		case Peg.Type.Purple:
			_purplePegs.Add(peg);
			break;
		default:
			_defaultPegs.Add(peg);
			break;
		}
	}

	private void OnBoardStateChanged(BoardManager.State newState) {
		switch ((newState)) {
		case BoardManager.State.RevealBoard:
			// Randomizing runs only once when _randomizedPegs is set. The refill branch of
			// RandomizePegs never sets it, so with refills on it runs at every reveal.
			if (!_randomizedPegs)
				RandomizePegs();

			_pegsAtBeginningOfShot = _allPegsAndBricks.Count;
			break;
		case BoardManager.State.ReadyToShoot:
			// The first ReadyToShoot only arms the flag, because RandomizePegs has just chosen
			// purple pegs. Every later shot reshuffles them.
			if (_selectPurplePegsNextShot) {
				SelectPurplePegs();
			} else {
				_selectPurplePegsNextShot = true;
			}

			_pegsTouchedThisShot = 0;
			_redPegsTouchedThisShot = 0;
			_pegsAtBeginningOfShot = _allPegsAndBricks.Count;
			_armoredPegTouched = false;
			break;
		}
	}

	public void ResetIndestructibleTouchedState() {
		var numberOfPegs = _indestructibleBricks.Count;
		for (var i = 0; i < numberOfPegs; i++)
			_indestructibleBricks[i].ForceTouchedState(false);
	}

	public void CrumbleBoard() {
		StartCoroutine(CrumbleBoardCoroutine());
	}

	public void FakeCrumbleBoard() {
		_touchedPegs.Clear();

		if (OnCrumbleComplete != null)
			OnCrumbleComplete();
	}

	private IEnumerator CrumbleBoardCoroutine() {
		// The lock is held for the whole crumble, delays included, and released before
		// OnCrumbleComplete fires.
		Managers.boardManager.shotCompleteLock.Acquire(this);

		yield return new WaitForSeconds(preCrumbleDelay);

		Peg[] pegs = null;

		// In fever at shot complete, the whole board crumbles, not only the touched pegs.
		if (Managers.feverManager.IsFeverModeActive() && Managers.boardManager.state == BoardManager.State.ShotComplete) {
			// A copy is taken because RemovePeg edits the source lists during the loop.
			pegs = _allPegsAndBricks.ToArray();
			if (_bonusPegStar) {
				Destroy(_bonusPegStar);
				_bonusPegStar = null;
			}
		} else {
			pegs = _touchedPegs.ToArray();
			_touchedPegs.Clear();
		}

		foreach (var peg in pegs) {
			RemovePeg(peg);
			// The total time is about pre + n × crumble + post. For example, 10 pegs at 0.1 s with
			// 0.5 s before and after takes about 2 s.
			yield return new WaitForSeconds(crumbleDelay);
		}

		yield return new WaitForSeconds(postCrumbleDelay);

		Managers.boardManager.shotCompleteLock.Release(this);
		if (this.OnCrumbleComplete != null)
			this.OnCrumbleComplete();
	}

	public void RemovePeg(Peg peg) {
		// A second call for the same peg does nothing, so pegs already crumbled can appear in
		// later lists.
		if (peg == null || peg.IsRemoved)
			return;

		Managers.soundManager.PegClear(peg);

		peg.OnPegRemoved();
		// Refillable pegs are deactivated and marked dirty instead of destroyed, so a later refill
		// can reuse them.
		if (peg.canRefill && Managers.curatedRandomnessManager.refillPegs) {
			peg.gameObject.SetActive(false);
			peg.MarkDirty();
		} else {
			Destroy(peg.gameObject);
		}

		_touchedPegs.Remove(peg);
		_allPegsAndBricks.Remove(peg);
		_pegs.Remove(peg);
		_redPegs.Remove(peg);
		_defaultPegs.Remove(peg);
		_bricks.Remove(peg);
		_purplePegs.Remove(peg);
		_armoredPegs.Remove(peg);

		var groupNumber = ((int)peg.pegGroup) - 1;
		if (groupNumber >= 0)
			_groupedPegs[groupNumber].Remove(peg);

		// The event fires only after the peg has left every list.
		if (OnPegRemoved != null)
			OnPegRemoved(peg);
	}

	public int GetNumberOfPegsLeft() {
		// For example, 50 pegs at the start of the shot with 7 touched gives 43. The result never
		// goes below 0.
		return Math.Max(0, _pegsAtBeginningOfShot - _pegsTouchedThisShot);
	}

	public int GetNumberOfRedPegsLeft() {
		// _redPegsTouched spans all shots and is serialized, unlike the per-shot count.
		return Math.Max(0, _actualRedPegsCount - _redPegsTouched);
	}

	public void PegTouched(Peg peg, PhysShape toucher) {
		if (!_suppressPegSound)
			Managers.soundManager.PlayPegHit(_pegsTouchedThisShot);

		_touchedPegs.Add(peg);

		_pegsTouchedThisShot++;

		switch (peg.type) {
		case Peg.Type.Red:
			_redPegsTouched++;
			_redPegsTouchedThisShot++;
			break;
		}

		// Only one bonus star exists at a time. Later bonus hits do not move it.
		if (peg.IsBonusPeg && _bonusPegStar == null) {
			_bonusPegStar = (GameObject)Instantiate(bonusPegStarPrefab);
			_bonusPegStar.transform.position = peg.transform.position;
		}

		if (OnPegTouched != null)
			OnPegTouched(peg, toucher);

		Managers.feverManager.OnPegTouched(peg, toucher);
	}

	public void ArmoredPegTouched() {
		_armoredPegTouched = true;
	}

	private bool CanPegsGroupHaveMoreOfColor(Peg peg, Peg.Type type) {
		var groupNumber = ((int)peg.pegGroup) - 1;
		if (groupNumber >= 0)
			return _pegGroupParams[groupNumber].CurrentColorCountIsLessThanMax(type);
		return true;
	}

	private bool CanPegBeColored(Peg peg, Peg.Type type) {
		// A peg forced to any color may only take a color it is forced to, never Default. Unforced
		// pegs take Green and Red only within their group's maximum. Purple ignores group limits,
		// and Bonus is never assigned.
		var forced = peg.greenStatus == Peg.AllowedState.Forced ||
					 peg.purpleStatus == Peg.AllowedState.Forced ||
					 peg.orangeStatus == Peg.AllowedState.Forced;
		if (!forced) {
			switch (type) {
			case Peg.Type.Default:
				return true;
			case Peg.Type.Green:
				return peg.greenStatus != Peg.AllowedState.Disallowed &&
					CanPegsGroupHaveMoreOfColor(peg, type);
			case Peg.Type.Purple:
				return peg.purpleStatus != Peg.AllowedState.Disallowed;
			case Peg.Type.Red:
				return peg.orangeStatus != Peg.AllowedState.Disallowed &&
					CanPegsGroupHaveMoreOfColor(peg, type);
			case Peg.Type.Bonus:
				return false;
			}
		} else {
			switch (type) {
		case Peg.Type.Default:
			return false;
		case Peg.Type.Green:
			return peg.greenStatus == Peg.AllowedState.Forced;
		case Peg.Type.Purple:
			return peg.purpleStatus == Peg.AllowedState.Forced;
		case Peg.Type.Red:
			return peg.orangeStatus == Peg.AllowedState.Forced;
		case Peg.Type.Bonus:
			return false;
			}
		}
		
		return false;
	}

	public List<Peg> FindRandomizablePegs(List<Peg> pegList, bool anyPegOrBrick = false) {
		return pegList.FindAll(peg =>
		peg != null &&
		((anyPegOrBrick || peg.type == Peg.Type.Default) &&
		!peg.IsBonusPeg && peg.canRefill &&
		(anyPegOrBrick || !peg.isBrick) && !peg.IsArmored));
	}

	/// <summary>
	/// Picks random pegs and assigns a type to them. It queries each peg to see if it is allowed to be the requested 
	/// type, and only does the peg type swap if so.
	/// </summary>
	/// <returns>The number of pegs randomized.</returns>
	/// <param name="pegList">All pegs (or bricks) this function should attempt to randomize, including bonus, armored, and already randomized pegs.</param>
	/// <param name="pegType">Peg type to randomly select as.</param>
	/// <param name="numberToColor">Number to randomly select as 'pegType'.</param>
	/// <param name="minDistanceBetweenPegs">Minimum distance between pegs of the same peg type.</param>
	/// <param name="weightFunction">Function to weight the chance each (randomizable) peg has of being chosen.</param>
	public int ColorRandomPegs(List<Peg> pegList, Peg.Type pegType, int numberToColor, float minDistanceBetweenPegs, Func<Peg, float> weightFunction = null) {
		// Empty input or a count of zero or less colors nothing, and OnPegsColored is not raised.
		if (pegList.Count <= 0 || numberToColor <= 0)
			return 0;

		if (weightFunction == null)
			weightFunction = defaultWeightFunction;

		var changedPegs = new List<Peg>(numberToColor);
		// Pegs that already have this color count toward the distance rule, as do those colored in
		// this call.
		var coloredPegs = pegList.FindAll(peg => peg.type == pegType);
		// Only Default, non-bonus pegs that are allowed the color can be picked.
		var candidatePegs = pegList.FindAll((Peg peg) => { return peg != null &&
			peg.type == Peg.Type.Default && !peg.IsBonusPeg && CanPegBeColored(peg, pegType); });

		for (var i = 0; i < numberToColor;) {
			if (minDistanceBetweenPegs > 0) {
				// The filter runs again each round against the growing set of colored pegs.
				candidatePegs = candidatePegs.FindAll(peg => {
					var valid = true;
					foreach (var coloredPeg in coloredPegs) {
						if (Vector3.Distance(peg.transform.position, coloredPeg.transform.position) < minDistanceBetweenPegs) {
							valid = false;
							break;
						}
					}
					return valid;
				});
			}

			// Running out of candidates ends early, so the return value can be less than
			// numberToColor.
			if (candidatePegs.Count == 0) {
				PDebug.LogWarning("No pegs left to color " + pegType);
				break;
			}

			var peg = PMMathUtils.WeightedSelect(candidatePegs, weightFunction);
			if (peg == null) {
				// If the weighting function selects a null peg, we need to remove null pegs and re-roll.
				candidatePegs = candidatePegs.FindAll(peg2 => peg2 != null);
				continue;
			}

			peg.type = pegType;

			coloredPegs.Add(peg);
			changedPegs.Add(peg);
			candidatePegs.Remove(peg);
			i++;

			UpdateGroupPegColorCounts(peg);

			// A pick can fill its group's maximum, so the remaining candidates are checked again.
			candidatePegs = candidatePegs.FindAll(peg2 => CanPegBeColored(peg2, pegType));
		}

		// The event fires even when nothing could be colored, with an empty list.
		if (OnPegsColored != null)
			OnPegsColored(changedPegs, pegType);

		return changedPegs.Count;
	}

	private void UpdateGroupPegColorCounts(Peg peg) {
		var groupNumber = ((int)peg.pegGroup) - 1;
		if (groupNumber >= 0)
			_pegGroupParams[groupNumber].IncrementPegCountForColor(peg.type);
	}

	/// <summary>
	/// Pulls out the Green and orange pegs which are forced before randomization
	/// </summary>
	/// <param name="pegList">Peg list.</param>
	/// <param name="forcedGreenCount">How many pegs were forced to be green.</param>
	/// <param name="forcedOrangeCount">How many pegs were forced to orange.</param>
	private static void ForceColorGreenAndOrangePegs(List<Peg> pegList, out int forcedGreenCount, out int forcedOrangeCount) {
		// A forced green takes precedence over a forced orange on the same peg.
		forcedGreenCount = 0;
		forcedOrangeCount = 0;

		foreach (var peg in pegList) {
			if (peg.IsBonusPeg)
				continue;
			if (peg.greenStatus == Peg.AllowedState.Forced) {
				peg.type = Peg.Type.Green;
				forcedGreenCount++;
			} else if (peg.orangeStatus == Peg.AllowedState.Forced) {
				peg.type = Peg.Type.Red;
				forcedOrangeCount++;
			}
		}
	}

	/// <summary>
	/// Resets the internal lists of red, default, and armored pegs.
	/// </summary>
	public void ResetPegLists() {
		// The purple list is left as it is, and bricks are sorted by type like pegs.
		_redPegs.Clear();
		_defaultPegs.Clear();
		_armoredPegs.Clear();
		foreach (var peg in _allPegsAndBricks) {
			switch(peg.type) {
			case Peg.Type.Red:
				_redPegs.Add(peg);
				break;
			case Peg.Type.Default:
				_defaultPegs.Add(peg);
				break;
			}
			if (peg.IsArmored)
				_armoredPegs.Add(peg);
		}
	}

	/// <summary>
	/// Randomizes the pegs. The number of green and red pegs is specified by GreenPegsCount and RedPegsCount.
	/// </summary>
	private void RandomizePegs() {
		// The clock seed is used only to draw the real seed, which falls in 1 to maxRandomSeed - 1
		// (1 to 99 with the default of 100). Recording it lets the layout be reproduced.
		Random.seed = (int)DateTime.Now.Ticks;
		Random.seed = Random.Range(1, maxRandomSeed); 

		MetricsManager.telemetry_rs = Random.seed;

		// If refills are on, let CuratedRandomnessManager assign peg types via it's algorhithm
		if (Managers.curatedRandomnessManager.refillPegs) {
			Managers.curatedRandomnessManager.RandomizeBoard(_allPegsAndBricks, false);
			ResetPegLists(); // Force Manager to track up to date peg list
			SelectPurplePegs(); // Color some purple pegs for a little extra goal thrill
		} else {
			// Check interaction manager to see which color boosts are active and set peg
			// weights accordingly. Important not to warn about lack of greens if boosts are running.
			Managers.adaptiveDifficultyManager.SetPegWeightFunctions();

			// we should always have at least _some_ pegs (unless we have _all_ bricks)
			if (_allPegsAndBricks.Count > 0) {
				var remainingPegs = new List<Peg>(_allPegsAndBricks);

				int preForcedGreenPegs;
				int preForcedOrangePegs;
				ForceColorGreenAndOrangePegs(remainingPegs, out preForcedGreenPegs, out preForcedOrangePegs);
				// These can go to zero or below when more pegs are forced than requested. For
				// example, greenPegsCount 4 with 1 forced leaves 3. ColorRandomPegs colors nothing
				// for a count of zero or less.
				var greenPegsToColor = greenPegsCount - preForcedGreenPegs;
				var orangePegsToColor = redPegsCount - preForcedOrangePegs;

				// Each group's minimums are met first, and whatever budget is left is spread over
				// the whole board.
				foreach (var thisPegGroup in _groupedPegs) {
					var index = _groupedPegs.IndexOf(thisPegGroup);
					var thisPegGroupParams = _pegGroupParams[index];
					greenPegsToColor = ColorMinimumPegsInGroup(thisPegGroup, thisPegGroupParams, Peg.Type.Green, greenPegsToColor);
					orangePegsToColor = ColorMinimumPegsInGroup(thisPegGroup, thisPegGroupParams, Peg.Type.Red, orangePegsToColor);
				}

				ColorRandomPegs(remainingPegs, Peg.Type.Green, greenPegsToColor, minDistanceBetweenGreenPegs, greenPegWeightFunction);
				ColorRandomPegs(remainingPegs, Peg.Type.Red, orangePegsToColor, minDistanceBetweenRedPegs, orangePegWeightFunction);
				ResetPegLists();
				// This takes the real count after coloring, which falls short of redPegsCount when
				// candidates ran out.
				_actualRedPegsCount = _redPegs.Count;
				// Purple selection reads _defaultPegs, so it must come after ResetPegLists.
				SelectPurplePegs();
				SelectArmoredPegs();
			}

			_randomizedPegs = true;
		}
	}

	/// <summary>
	/// Each group of pegs has a minimum and maximum number of each peg color that is supposed to be colored in.  This function
	/// makes sure that this happens before other peg coloring takes place.
	/// </summary>
	/// <returns>The number of pegs remaining to be colored.</returns>
	/// <param name="pegList">Peg list.</param>
	/// <param name="groupParams">Group parameters.</param>
	/// <param name="pegColor">Peg color.</param>
	/// <param name="maxPegs">Max pegs.</param>
	private int ColorMinimumPegsInGroup(List<Peg> pegList, PegGroupParams groupParams, Peg.Type pegColor, int maxPegs) {
		// The group minimum is capped at the remaining budget. For example, a budget of 5 with a
		// minimum of 2 and 2 colored returns 3.
		if (pegList.Count == 0)
			return maxPegs;

		var distance = 0f;
		Func<Peg, float> weightFunc = null;
		if (pegColor == Peg.Type.Green) {
			distance = minDistanceBetweenGreenPegs;
			weightFunc = greenPegWeightFunction;
		} else if (pegColor == Peg.Type.Red) {
			distance = minDistanceBetweenRedPegs;
			weightFunc = orangePegWeightFunction;
		}
		var pegsRequired = groupParams.GetMinPegsForColor(pegColor);
		if (maxPegs < pegsRequired) {
			PDebug.LogWarning("Can't color all the pegs required in the groups");
			pegsRequired = maxPegs;
		}
		var pegsColored = ColorRandomPegs(pegList, pegColor, pegsRequired, distance, weightFunc);
		return maxPegs - pegsColored;
	}

	/// <summary>
	/// Reset all purple pegs to default type and re-randomize the number of purple pegs from the remaining default pegs.
	/// </summary>
	private void SelectPurplePegs() {
		// Reset Purple Pegs back to defaults
		var tempDefaultPegs = new List<Peg>();
		foreach (var peg in _purplePegs) {
			if (peg != null) {
				peg.type = Peg.Type.Default;
				tempDefaultPegs.Add(peg);
			}
		}
		_purplePegs.Clear();

		// Re-add pegs that are forced purple
		var forcedPegs = 0;
		// Forced purple pegs are not counted against the random picks. A count at or above
		// purplePegsCount leaves nothing to choose at random.
		foreach (var peg in _allPegsAndBricks) {
			if (peg.purpleStatus == Peg.AllowedState.Forced) {
				peg.type = Peg.Type.Purple;
				forcedPegs++;
			}
		}

		// Select a number of random pegs and make them purple
		ColorRandomPegs(_defaultPegs, Peg.Type.Purple, purplePegsCount - forcedPegs, 0, purplePegWeightFunction);

		// Keep purple peg and all pegs list references up-to-date
		foreach (var peg in _allPegsAndBricks) {
			if (peg.type == Peg.Type.Purple) {
				_purplePegs.Add(peg);
			}
		}

		// Append the default pegs we reset to the default pegs list, if not already there
		foreach (var peg in tempDefaultPegs) {
			if (!_defaultPegs.Contains(peg))
				_defaultPegs.Add(peg);
		}
	}

	/// <summary>
	/// Update the armored peg list.
	/// </summary>
	private void SelectArmoredPegs() {
		// Take the already armored pegs out of the candidates.
		foreach (var peg in _armoredPegs) {
			// Pegs already armored are taken out so they cannot be picked twice, and all are
			// appended back at the end. This leaves armored pegs last in _allPegsAndBricks.
			_allPegsAndBricks.Remove(peg);
		}

		// Select a number of random pegs and make them armored
		for (var i = 0; i < armoredPegsCount; i++) {
			if (_allPegsAndBricks.Count <= 0)
				break;
			// The pick is uniform, with no weighting, and may land on a brick or any colored peg.
			var index = Random.Range(0, _allPegsAndBricks.Count);
			var peg = _allPegsAndBricks[index];
			peg.SetArmored(Peg.ArmorType.Goop, true);
			_armoredPegs.Add(peg);
			_allPegsAndBricks.RemoveAt(index);
		}
		_allPegsAndBricks.AddRange(_armoredPegs);
	}

	/// <summary>
	/// Given a specified point and a radius, find any board Pegs within that radius.
	/// </summary>
	public List<Peg> FindPegsInRadius(Vector3 startPoint, float radius) {
		var pegsInRange = new List<Peg>();
		// Comparing squared distances avoids a square root. Only X and Y count, and a peg exactly
		// on the radius is excluded.
		var radiusSquared = radius * radius;
		
		Managers.pegManager.allPegsAndBricks.ForEach(obj => {
			if (!obj.IsTouched() && VectorUtils.Get2DDistanceSquared(obj.transform.position, startPoint) < radiusSquared) {
				pegsInRange.Add(obj);
			}
			return;
		});
		
		return pegsInRange;
	}

	/// <summary>
	/// Given a specified point and a radius, find all board Pegs within that radius.
	/// </summary>
	public List<Peg> FindAllPegsInRadius(Vector3 startPoint, float radius) {
		var pegsInRange = new List<Peg>();
		var radiusSquared = radius * radius;
		
		Managers.pegManager.allPegsAndBricks.ForEach(obj => {
			if (VectorUtils.Get2DDistanceSquared(obj.transform.position, startPoint) < radiusSquared) {
				pegsInRange.Add(obj);
			}
			return;
		});
		
		return pegsInRange;
	}

	public List<Peg> FindIndestructibleBricksInRadius(Vector3 startPoint, float radius) {
		var pegsInRange = new List<Peg>();
		var radiusSquared = radius * radius;

		_indestructibleBricks.ForEach(obj => {
			if (!obj.IsTouched() && VectorUtils.Get2DDistanceSquared(obj.transform.position, startPoint) < radiusSquared) {
				pegsInRange.Add(obj);
			}
			return;
		});

		return pegsInRange;
	}

	/// <summary>
	/// Returns a list of all Pegs with the Type Default.
	/// </summary>
	public List<Peg> FindAllBluePegs() {
		var bluePegs = new List<Peg>();
		_allPegsAndBricks.ForEach(obj => {
			if (obj.type == Peg.Type.Default) {
				bluePegs.Add(obj);
			}
			return;
		});
		return bluePegs;
	}
	
	public string GetABTestResourceID() {
		return null;
	}

    public void ApplyABTestVariables(Dictionary<string, string> variables) {
		foreach (var key in variables.Keys) {
			var value = variables[key];
			switch (key) {
				case ABTestVariableGreenPegCount:
					// Only green_peg_count is read. Values are applied with a floor of
					// MinGreenPegCount (0).
					ABTestManager.TryConvertValueAbsolute(value, ref greenPegsCount, MinGreenPegCount);
					break;
			}
		}
	}
}
