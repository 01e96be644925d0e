/*
 * Holds per-group limits on green and red pegs plus a running count of how many have been colored,
 * which PegManager reads when coloring pegs by group. The PegPath classes hold layout settings for
 * a row of pegs on a line, circle, oval, rectangle or spline; only the circle, curve and oval
 * shapes report IsCurved as true.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
[Serializable]
public class PegGroupParams {
	public int minGreenPegs;
	public int maxGreenPegs;
	public int minOrangePegs;
	public int maxOrangePegs;

	private int _currentGreen;
	private int _currentOrange;
	private Dictionary<Peg.Type, int> _currentPegCounts;
	private Dictionary<Peg.Type, int> _minimumPegCounts;
	private Dictionary<Peg.Type, int> _maximumPegCounts;
	
	/// <summary>
	/// Must run before the other methods, because the dictionaries are built only here; later edits
	/// to the public min/max fields take effect only after another Init, which also resets current
	/// counts to zero.
	/// </summary>
	public void Init() {
		_currentPegCounts = new Dictionary<Peg.Type, int>();
		_currentPegCounts.Add(Peg.Type.Green, 0);
		_currentPegCounts.Add(Peg.Type.Red, 0);

		_minimumPegCounts = new Dictionary<Peg.Type, int>();
		_minimumPegCounts.Add(Peg.Type.Green, minGreenPegs);
		_minimumPegCounts.Add(Peg.Type.Red, minOrangePegs);

		_maximumPegCounts = new Dictionary<Peg.Type, int>();
		_maximumPegCounts.Add(Peg.Type.Green, maxGreenPegs);
		_maximumPegCounts.Add(Peg.Type.Red, maxOrangePegs);
	}
	
	/// <summary>
	/// Only Green and Red have entries, so any other type, such as Purple, gets 0.
	/// </summary>
	public int GetMinPegsForColor(Peg.Type pegColor) {
		if (_minimumPegCounts.ContainsKey(pegColor))
			return _minimumPegCounts[pegColor];
		return 0;
	}
	
	public int GetMaxPegsForColor(Peg.Type pegColor) {
		if (_maximumPegCounts.ContainsKey(pegColor))
			return _maximumPegCounts[pegColor];
		return 0;
	}
	
	public void IncrementPegCountForColor(Peg.Type pegColor) {
		if (_currentPegCounts.ContainsKey(pegColor))
			_currentPegCounts[pegColor]++;
	}
	
	/// <summary>
	/// Types without entries return true, so Purple is never capped; with maxGreenPegs 2 and two
	/// greens counted, 2 &lt; 2 gives false.
	/// </summary>
	public bool CurrentColorCountIsLessThanMax(Peg.Type pegColor) {
		if (_maximumPegCounts.ContainsKey(pegColor) && _currentPegCounts.ContainsKey(pegColor))
			return _currentPegCounts[pegColor] < _maximumPegCounts[pegColor];
		return true;
	}
}
public class PegPath : MonoBehaviour {
	public GameObject pegPrefab;
	public float distanceBetweenPegs;
	public bool isIndestructible;
	public Peg.BrickStyle brickStyle;
	public bool startArmored;
	public List<GameObject> pegs;
	public float customBrickYScale = 1;
	public Peg.ArmorType armorType = Peg.ArmorType.None;

	public virtual bool IsCurved { get { return false; } }
}
[ExecuteInEditMode]
public class PegPathCircle : PegPath {
	public float radius;
	public override bool IsCurved { get { return true; } }
}
[ExecuteInEditMode]
public class PegPathLine : PegPath {
	public float length;
}
[RequireComponent(typeof(CurvySpline))]
public class PegPathCurve : PegPath {
	public override bool IsCurved { get { return true; } }
}
[ExecuteInEditMode]
public class PegPathOval : PegPath {
	public float ovalWidth;
	public float ovalHeight;
	public override bool IsCurved { get { return true; } }
}
[ExecuteInEditMode]
public class PegPathRectangle : PegPath {
	public float width;
	public float height;
}
