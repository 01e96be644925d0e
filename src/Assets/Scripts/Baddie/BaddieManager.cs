/*
 * Spawns baddieCount baddie prefabs under the level objects at board start, with the count
 * optionally overridden by a game-data tunable and an A/B test multiplier. It also owns the
 * targetPegs list that Baddie instances use to avoid choosing the same peg. The list is cleared
 * whenever the board enters any state other than ReadyToShoot, and before a state snapshot is
 * restored, so that restored baddies can re-register their targets.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaddieManager : MonoBehaviour, ABTestable {
    private const string ABTestVariableBaddieCountMultiplier = "baddie_count_multiplier";
    private const int MinBaddieCount = 0; // Don't allow baddies to creep in when we're supposed to disable them in the A/B test

    public GameObject baddiePrefab;
    public int baddieCount;

    private List<Peg> _targetPegs = new List<Peg>();

    public List<Peg> targetPegs
    {
        get { return _targetPegs; }
    }

    private void Awake() {
        if (GameDataTunables.IsGameDataTunablesEnabled()) {
            int? value;
            GameDataTunables.GetBaddieCount(Managers.boardManager.levelDescriptiveName, out value);
            // The tunable replaces the inspector count only when it returns a value.
            baddieCount = (value.HasValue && value.HasValue) ? value.Value : baddieCount;
        }

        SharedManagers.abTestManager.RegisterTestable(this);

        Managers.boardManager.OnBoardStart += OnBoardStart;
        Managers.boardManager.OnStateChanged += OnBoardStateChanged;
        Managers.serializationManager.OnBeforeStateSnapshotRestore += OnBeforeStateSnapshotRestore;
    }

    private void OnDestroy() {
        SharedManagers.abTestManager.UnregisterTestable(this);
    }

    private void OnBeforeStateSnapshotRestore()
    {
        // Empties the list so that baddies deserialized from the snapshot re-add only their own
        // restored targets.
        _targetPegs.Clear();
    }

    private void OnBoardStart() 
    {
        Transform levelObjects = Managers.objectRegistry.levelObjects.transform;

        // A count of zero or below spawns no baddies.
        for (int i = 0; i < baddieCount; i++) {
            GameObject baddieInstance = (GameObject)Instantiate(baddiePrefab);
            Transform baddieTransform = baddieInstance.transform;
            // Setting the parent keeps the world transform by default. Reapplying the prefab's
            // local scale and position makes them relative to levelObjects instead.
            Vector3 scale = baddieTransform.localScale;
            Vector3 position = baddieTransform.localPosition;
            baddieTransform.parent = levelObjects;
            baddieTransform.localScale = scale;
            baddieTransform.localPosition = position;
        }
    }

    private void OnBoardStateChanged(BoardManager.State currentState) 
    {
        if (currentState != BoardManager.State.ReadyToShoot) {
            // Clear the list of target pegs if the state has changed since we no longer need it
            _targetPegs.Clear();
        }
    }
    
    // A/B TESTING
    public string GetABTestResourceID ()
    {
        return null;
    }

    public void ApplyABTestVariables(Dictionary<string,string> variables)
    {
        string baddieCountStr;
        if( variables.TryGetValue (ABTestVariableBaddieCountMultiplier, out baddieCountStr ) ) {
            // The parsed multiplier updates baddieCount in place through the ref argument, with
            // MinBaddieCount as the floor.
            ABTestManager.TryConvertValueMultiplier(baddieCountStr, ref baddieCount, MinBaddieCount, 1 );
        }
    }
}
