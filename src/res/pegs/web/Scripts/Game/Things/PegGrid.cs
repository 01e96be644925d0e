/*
 * Builds and refills a staggered grid of pegs, keeps counts of the red and green pegs on it, and
 * reports to the board manager when a refill has finished. When the board enters its refill state,
 * every empty slot gets a new peg from the prefab. Each new peg starts above its slot and is
 * tweened down into place. Some of the new pegs are colored red or green within the per-color
 * caps. Each tween's completion callback removes its peg from the pending list, and the refill is
 * reported complete once that list is empty. A removed peg frees its slot and lowers its color
 * count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PegGrid : MonoBehaviour {
	
	/// <summary>
	/// Added to _minX, so it shifts every peg's x by this amount.
	/// </summary>
	private const float FuzzyOffsetX = 0.001F;
	
	public int width;					// number of pegs wide
	public int height;					// number of pegs high
	public float intervalX;				// horizontal spacing between pegs
	public float intervalY;				// vertical spacing between pegs
	public GameObject pegPrefab;		// the prefab to build from
	
	public int maxSimultaneousRedPegs;
	public float redPegChance;
	public int maxSimultaneousGreenPegs;
	public float greenPegChance;
	
	public float newPegStartOffsetY;
	public float newPegTweenDelay;
	public float newPegTweenTime;
	
	
	/// <summary>
	/// Indexed [x][y], with width columns of height slots each; a null entry is an empty slot that
	/// the next refill fills.
	/// </summary>
	private List<List<Peg>> _pegs;		// pegs
	private float _minX;				// min X value for calculating grid space for Pegs
	private float _maxY;				// max Y value for calculating grid space for Pegs
	
	
	/// <summary>
	/// Pegs from the current refill whose drop tween has not finished yet.
	/// </summary>
	private List<Peg> _refillPegs = new List<Peg>();
	private int _totalPegCount;
	
	private int _redPegCount;
	private int _greenPegCount;
	/// <summary>
	/// While true, the random chance rolls are skipped, so the first fill gets the full color
	/// quota.
	/// </summary>
	private bool _firstFill = true;
	
	private void Awake() {
		_pegs = new List<List<Peg>>(width);
		for (int x = 0; x < width; x++) {
			List<Peg> column = new List<Peg>(height);
			_pegs.Add(column);
			for (int y = 0; y < height; y++) {
				column.Add(null);
			}
		}
		
		// Centres the grid on the parent: width 5 and intervalX 1 give _minX = -2 + 0.001.
		_minX = ((width - 1) * intervalX * -0.5F) + FuzzyOffsetX;
		_maxY = ((height - 1) * intervalY * 0.5F);
		_totalPegCount = width * height;
		
		Managers.curatedRandomnessManager.refillPegs = true;
		
		// subscribe to events
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
		Managers.pegManager.OnPegRemoved += OnPegRemoved;
	}
	
	
	private void OnBoardStateChanged(BoardManager.State currentState) {
		// test for Pegs refill time
		if (currentState == BoardManager.State.RefillPegs) {
			StartCoroutine(RefillPegs());
		}
	}
	
	private IEnumerator RefillPegs() {
		Transform myTransform = transform;
		PegManager pegManager = Managers.pegManager;
		
		// populate empty grid spaces with new pegs and move into place via iTween
		for (int x = 0; x < width; x++) {
			List<Peg> column = _pegs[x];
			for (int y = 0; y < height; y++) {
				if (column[y] == null) {
					// construct Peg GameObject
					GameObject newPegObject = (GameObject)Object.Instantiate(pegPrefab);
					Transform newPegTransform = newPegObject.transform;
					
					// initialize Peg GameObject
					newPegTransform.parent = myTransform;
					newPegTransform.localScale = Vector3.one;
					// calculate new Peg position, taking into account the offset between even and odd rows
					float newPegX = _minX + (x * intervalX) + ((y % 2) * intervalX * 0.5F);
					float newPegY = _maxY - (y * intervalY);
					// Starts newPegStartOffsetY above the slot, and the MoveBy tween lowers it.
					newPegTransform.localPosition = new Vector3(newPegX, newPegY + newPegStartOffsetY);
					
					Peg newPeg = newPegObject.GetComponent<Peg>();
					newPeg.gridX = x;
					newPeg.gridY = y;
					
					column[y] = newPeg;
					
					_refillPegs.Add(newPeg);
					
					Hashtable tweenParams = new Hashtable();
					tweenParams.Add("y", -newPegStartOffsetY * Managers.boardManager.boardScale);
					tweenParams.Add("time", newPegTweenTime);
					// Lower rows and left columns start first: with height 5, slot (0,4) waits one
					// delay unit and slot (0,0) waits five.
					tweenParams.Add("delay", (newPegTweenDelay * (height - y)) + (newPegTweenDelay * x));
					tweenParams.Add("oncomplete", "OnPegTweenComplete");
					tweenParams.Add("oncompletetarget", gameObject);
					tweenParams.Add("oncompleteparams", newPeg);
				
					iTween.MoveBy(newPegObject, tweenParams);
				}
			}
		}
		
		// allow iTween one frame to set things up
		yield return null;
		
		int refillPegsCount = _refillPegs.Count;

		int addRedPegsCount = maxSimultaneousRedPegs;
		
      Debug.LogWarning("needed=" + addRedPegsCount + ", existing=" + _redPegCount);
		int addGreenPegsCount = maxSimultaneousGreenPegs;
		
		// Subtracts the existing count from the cap: a cap of 3 with 1 existing red gives 3 -
		// max(0, 3+1-3) = 2.
		addRedPegsCount -= Mathf.Max(0, addRedPegsCount + _redPegCount - maxSimultaneousRedPegs);
		addGreenPegsCount -= Mathf.Max(0, addGreenPegsCount + _greenPegCount - maxSimultaneousGreenPegs);
		
      Debug.LogWarning("BEFORE - redPegsCount=" + addRedPegsCount + ", greenPegsCount=" + addGreenPegsCount);
		
      // After the first fill, each remaining slot in the quota survives only with the color's
      // chance.
      if (!_firstFill) { 
			int actualAddRedPegsCount = 0;
			for (int i = 0; i < addRedPegsCount; ++i) {
				if (Random.value < redPegChance) {
					actualAddRedPegsCount++;
				}
			}
			addRedPegsCount = actualAddRedPegsCount;
			
			int actualAddGreenPegsCount = 0;
			for (int i = 0; i < addGreenPegsCount; ++i) {
				if (Random.value < greenPegChance) {
					actualAddGreenPegsCount++;
				}
			}
			addGreenPegsCount = actualAddGreenPegsCount;
		}
		
	 	Debug.LogWarning("AFTER - redPegsCount=" + addRedPegsCount + ", greenPegsCount=" + addGreenPegsCount);
		
		if (addRedPegsCount > 0) {
			// Only this refill's new pegs are candidates for coloring.
			pegManager.ColorRandomPegs(_refillPegs, Peg.Type.Red, addRedPegsCount, 0f, null);
		}
		if (addGreenPegsCount > 0) {
			pegManager.ColorRandomPegs(_refillPegs, Peg.Type.Green, addGreenPegsCount, 0f, null);
		}
		
		// accounting
		for (int i = 0; i < refillPegsCount; ++i) {
			Peg peg = _refillPegs[i];
			
			switch (peg.type) {
			case Peg.Type.Red:
				_redPegCount++;
				break;
			case Peg.Type.Green:
				_greenPegCount++;
				break;
			}
			
			pegManager.NotifyPegAdded(peg);
		}
		
   	Debug.LogWarning("_redPegCount=" + _redPegCount);
		
		_firstFill = false;
	}
	
	private void OnPegTweenComplete(Peg peg) {
		_refillPegs.Remove (peg);
		// Completion is reported only when the last pending tween finishes.
		if (_refillPegs.Count <= 0) {
			Managers.boardManager.PegRefillComplete();
		}
	}
	
	private void OnPegRemoved(Peg peg) {
		// A peg with negative grid coordinates has already been cleared, so a repeat removal does
		// not change the slots or the counts.
		if (peg.gridX >= 0 && peg.gridY >= 0) {
			_pegs[peg.gridX][peg.gridY] = null;
			peg.gridX = -1;
			peg.gridY = -1;
			
			switch (peg.type) {
			case Peg.Type.Red:
				_redPegCount--;
            Debug.LogWarning("_redPegCount=" + _redPegCount);
				break;
			case Peg.Type.Green:
				_greenPegCount--;
				break;
			}
		}
	}
}
