/*
 * Draws the free-ball meter: progress of the accumulated ball score toward the score manager's
 * free-ball thresholds. Index 0 in GetThresholds is a zero that this class adds, and the marker
 * index from LinearMeter is shifted by one to pick the active meter object. That object is filled
 * by clipping. UpdateText shows the next threshold as localized text, and when a threshold is
 * passed it also flashes, pulses a glow and sends a particle trail to the ball counter. A cover
 * texture scrolls open when the board is revealed and closes when fever starts, except during boss
 * battles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FreeBallMeter : LinearMeter
{
	public float tweenTime = 0.4f;
	public float thickness = 0.2f;
	/// <summary>
	/// Below zero until SetupCircularMeter first measures a mesh; after that the cached value is
	/// used for every meter object.
	/// </summary>
	private float _radius = -1f;
	
	public tk2dTextMesh freeBallText;
	public tk2dTextMesh freeBallThresholdPassedText;
	public tk2dSprite meterFlash;
	public tk2dSprite meterGlow;
	public tk2dSprite meterBeamGlow;
	public tk2dSprite ballCounter;
	public Color32[] textColors;
	public Color32[] meterFlashColors;
	public GameObject[] meters;
	
	public GameObject trailEffectPrefab;
	public float trailEffectDuration = 0.5f;
	
	public GameObject freeBallMeterCover;
	public iTween.EaseType freeBallMeterCoverOpenTweenEaseType;
	public iTween.EaseType freeBallMeterCoverCloseTweenEaseType;
	public float freeBallMeterCoverTweenTime;

	private const string FreeBallKey = "FreeBallMeter";
	private const string FreeBallEarned = "FreeBallEarned";
	private int _currentMeterIndex;
	private string _localizedText;
	
	// Use this for initialization
	protected override void Start()
	{
		base.Start();
		
		foreach (GameObject meter in meters) {
			meter.SetActive(false);
		}
		
		_currentMeterIndex = 0;
		meters[_currentMeterIndex].SetActive(false);
		
		UpdateText(false);

		// Unsubscribing first keeps the handlers registered only once when Reset calls Start
		// again.
		Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
		Managers.feverManager.OnFeverStateChanged -= OnFeverStateChanged;
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
		Managers.feverManager.OnFeverStateChanged += OnFeverStateChanged;
	}

	void OnDestroy()
	{
		Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
		Managers.feverManager.OnFeverStateChanged -= OnFeverStateChanged;
	}

	protected override void Reset()
	{
		Start();
	}

	void OnBoardStateChanged(BoardManager.State newState)
	{
		if (newState == BoardManager.State.RevealBoard && !Managers.bossBattleManager.isBossBattleActive)
		{
			UpdateFreeBallMeterCover(true);
		}
	}

	void OnFeverStateChanged(FeverManager.State newState)
	{
		if (newState == FeverManager.State.Fevering && !Managers.bossBattleManager.isBossBattleActive)
		{
			UpdateFreeBallMeterCover(false);
		}
	}

	void UpdateFreeBallMeterCover(bool reveal)
	{
		// The cover is moved by shifting its texture offset one full unit in y: up to reveal it,
		// down to close it.
		Vector2 textureOffset = freeBallMeterCover.renderer.material.GetTextureOffset("_MainTex");
		
		Hashtable args;
		if (reveal)
		{
			args = new Hashtable();
			args["from"] = textureOffset.y;
			args["to"] = textureOffset.y + 1f;
		    args["easetype"] = freeBallMeterCoverOpenTweenEaseType;
		    args["time"] = freeBallMeterCoverTweenTime;
			args["onupdate"] = "OnMoveTweenUpdate";
			args["onupdatetarget"] = gameObject;
			args["oncomplete"] = "OnMoveTweenComplete";
			// Only the reveal tween deactivates the cover when it ends; the close tween turns it
			// on first and leaves it showing.
			args["oncompletetarget"] = gameObject;
			iTween.ValueTo(gameObject, args);
		}
		else
		{
			freeBallMeterCover.SetActive(true);
			
			args = new Hashtable();
			args["from"] = textureOffset.y;
			args["to"] = textureOffset.y - 1f;
			args["onupdate"] = "OnMoveTweenUpdate";
			args["onupdatetarget"] = gameObject;
		    args["easetype"] = freeBallMeterCoverCloseTweenEaseType;
		    args["time"] = freeBallMeterCoverTweenTime;
			iTween.ValueTo(gameObject, args);
		}
	}
	
	void OnMoveTweenUpdate(float newValue)
	{
		Material material = freeBallMeterCover.renderer.material;
		Vector2 textureOffset = material.GetTextureOffset("_MainTex");
		textureOffset.y = newValue;
		material.SetTextureOffset("_MainTex", textureOffset);
	}

	void OnMoveTweenComplete()
	{
		freeBallMeterCover.SetActive(false);
	}

	public void UpdateText(bool isThresholdPassed = false)
	{
		// Needs freeBallThresholds to have an entry at _currentMeterIndex.
		int currentThreshold = Managers.scoreManager.freeBallThresholds[_currentMeterIndex];
		
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("{SCORE}", ScoreUIController.FormatScoreString(currentThreshold));
		
		string tweenID = "freeBallTween";
		
		//Remove any active tweens
		iTween.StopByName(tweenID);
		
		tk2dTextMesh textMesh;
		if (isThresholdPassed)
		{
			textMesh = freeBallThresholdPassedText;
			
			//Update meter flash color on refill
			Color flashColor = meterFlashColors[_currentMeterIndex];
			meterFlash.color = flashColor;
			ballCounter.color = flashColor;
			
			Hashtable args = new Hashtable();
			args.Add("name", tweenID);
			args.Add("from", 0.4f);
			args.Add("to", 1f);
			// Ping-pongs the beam glow alpha between 0.4 and 1 until the next UpdateText call
			// stops it.
			args.Add("looptype", "pingpong");
			args.Add("time", tweenTime);
			args.Add("onupdate", "UpdateTween");
			args.Add("onupdatetarget", gameObject);
			
			iTween.ValueTo(gameObject, args);

			GameObject ballCounterAltDisplay = Managers.objectRegistry.ballCounterText.gameObject;
			List<Vector3> points = new List<Vector3>();
			points.Add(transform.position);
			points.Add(ballCounterAltDisplay.transform.position);
			
			GameObject particleObject = Managers.effectManager.DoParticleWipe(trailEffectPrefab, points, trailEffectDuration);
			particleObject.particleSystem.startColor = flashColor;
		}
		else
		{
			textMesh = freeBallText;
			textMesh.color = textColors[_currentMeterIndex];
		}
		
		string textID = isThresholdPassed ? FreeBallEarned : FreeBallKey;
		
		_localizedText = SharedManagers.localizationManager.GetLocalizedString(textID, parameters);
		textMesh.text = _localizedText;
		textMesh.Commit();
		
		// The two text meshes are shown one at a time, and the flash, glow, beam and counter
		// sprites appear only with the passed state.
		freeBallText.gameObject.SetActive(!isThresholdPassed);
		freeBallThresholdPassedText.gameObject.SetActive(isThresholdPassed);
		meterFlash.gameObject.SetActive(isThresholdPassed);
		meterGlow.gameObject.SetActive(isThresholdPassed);
		meterBeamGlow.gameObject.SetActive(isThresholdPassed);
		ballCounter.gameObject.SetActive(isThresholdPassed);
	}
	
	void UpdateTween(float newValue)
	{
		Color color = meterBeamGlow.color;
		color.a = newValue;
		meterBeamGlow.color = color;
	}

	protected void SetupCircularMeter(GameObject obj, float fraction)
	{
		obj.SetActive(true);
		
		if (_radius < 0)
		{
			// The radius runs along the middle of the ring: mesh half-width minus half the
			// thickness, scaled to the board.
			_radius = obj.GetComponent<MeshFilter>().mesh.bounds.extents.x - (thickness * 0.5f);
			_radius = _radius * Managers.boardManager.boardScale;
		}
		
		// Set object to zero rotation temporarily - we adjust the vertices later to be relative to the rotated object instead, so that the mesh can remain static
		Quaternion originalRotation = obj.transform.rotation;
		// The rotation is zeroed so the curve mesh is built unrotated, then restored afterwards.
		obj.transform.rotation = Quaternion.AngleAxis(0f, new Vector3(0f, 0f, 1f));
		
		// The arc spans 2π times fraction, so a fraction of 0.25 draws a quarter circle.
		Mesh mesh = MeshUtil.CreateCircularCurveMesh(2f * Mathf.PI * fraction,
			0f,
			obj.transform.position,
			_radius,
			thickness,
			obj,
			30);
			
		// Set color of new mesh to same as sprite
		tk2dSprite spr = obj.GetComponent<tk2dSprite>();
		Color32 color = (Color32) spr.color;
		MeshUtil.SetMeshColor(mesh, color);
		MeshUtil.ReplaceMesh(obj, mesh);
		
		// Now set the rotation back to normal
		obj.transform.rotation = originalRotation;		
	}
	
	protected void SetupSquareMeter(GameObject obj, float fraction)
	{
		obj.SetActive(true);
		tk2dClippedSprite clippedSprite = obj.GetComponent<tk2dClippedSprite>();
		// Clips the sprite's width to fraction and keeps its full height.
		clippedSprite.clipTopRight = new Vector2(fraction, 1f);
	}
	
	public override int[] GetThresholds()
	{
		int[] freeBallThresholds = Managers.scoreManager.freeBallThresholds;
		int numThresholds = freeBallThresholds.Length;
		// A leading 0 is added, so thresholds of 1000 and 5000 become 0, 1000 and 5000.
		int[] thresholds = new int[numThresholds + 1];	
		thresholds[0] = 0;
		for (int index = 0; index < numThresholds; ++index)
		{
			thresholds[index + 1] = freeBallThresholds[index];
		}
		return thresholds;
	}
	
	public override int GetCurrentValue()
	{
		return Managers.scoreManager.accumulatedBallScore;
	}
	
	protected override void SetMarkerStateByIndex(int index, bool active)
	{
		// Marker index i maps to meter i + 1 because of the 0 entry added in GetThresholds;
		// indexes outside the meters array are ignored.
		if (active && (index + 1) < meters.Length && (index + 1) > 0)
		{
			_currentMeterIndex = index + 1;
			meters[_currentMeterIndex].SetActive(true);
		}
		
		if (!active && (index + 1) < meters.Length && (index + 1) > 0)
		{
			// Deactivation turns off the current meter, whatever index is passed in.
			meters[_currentMeterIndex].SetActive(false);
		}
	}
	
	protected override void SetClippedFillFraction(float fraction)
	{
		// The fill always goes to the current meter, drawn as a clipped square.
		SetupSquareMeter(meters[_currentMeterIndex], fraction);
	}
}
