/*
 * Draws the aiming guide for a simulation path. DrawGuideForPath chooses among four styles: normal
 * dashed rectangles, a mesh guide for a master power with a custom guide, a super guide on the
 * secondary mesh while BJORN or EVIL_BJORN is active, and a sonic wave line for SONIC_SCREAM. All
 * mesh styles go through DrawMeshGuide, which rebuilds a reused Mesh through MeshUtil and calls
 * Graphics.DrawMesh. That draws for one frame only, so the guide must be requested every frame.
 * Update keeps drawing the sonic ball-shot guide from the last _sonicPath until the time set by
 * ActivateSonicBallShot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SmoothMoves;

[Serializable]
public class GuideParams {
	public Material guideMaterial;
	public float guideWidth = 1.0f;
	public float guideHeight = 1.0f;
	/// <summary>
	/// Multiplied by time since level load to give the mesh's starting Y texture offset, so higher
	/// values scroll faster.
	/// </summary>
	public float guideSpeed = 1;
}

public class GuideRenderer : MonoBehaviour {
	public float guideRectZCoordinate;
	public float guideRectWidth;
	public float guideRectHeight;
	public float guideRectSeparation;
	public Mesh masterPowerGuideMeshPrefab;
	public GameObject masterPowerEffectPrefab;
	public Material slideGuideMaterial;
	public Color guideStartColor;
	public Color guideEndColor;
	public float guideDistanceToEndColor;
	public float motionSpeed = 0.01f;
	public float secondaryGuideZOffset = -0.05f;

	public Mesh squareMesh;
	public Material material;
	
	/// <summary>
	/// Created lazily by ResetGuideMaterialProperty together with the _TintColor property ID.
	/// </summary>
	protected MaterialPropertyBlock _guideMaterialProperty;
	protected int _guideMaterialPropertyTintTag;
	protected Mesh _masterPowerGuideMesh;
	protected Mesh _secondaryGuideMesh;
	protected Matrix4x4 _matrix = new Matrix4x4();
	/// <summary>
	/// Reused across calls; the float overload of DrawMeshGuide overwrites every field it reads
	/// before each draw.
	/// </summary>
	protected MeshUtil.PathMeshCreationParams _meshParams;
	protected GameObject _slideGuideEffect;
	
	/// <summary>
	/// Dash transforms rebuilt on every DrawNormalGuide call and merged into one mesh.
	/// </summary>
	protected List<MeshUtil.RectangleParams> _rectangles = new List<MeshUtil.RectangleParams>();
	/// <summary>
	/// Filled by DrawSonicWaveGuide and read again by DrawSonicWaveBallShot, so the shot guide
	/// repeats the last aimed sonic path.
	/// </summary>
	protected List<SexyVector2> _sonicPath;
	protected List<SexyVector2> _sonicCollisions;
	protected float _sonicGuideEndTime;

	protected bool _isSonicBallShot;
	protected bool _isSlideGuideEffectActive;
	protected bool _isSuperGuideActive;

	#region unity methods
	/// <summary>
	/// A prefab mesh, when given, is used by reference rather than copied.
	/// </summary>
	void InitMasterPowerGuideMesh() {
		if (_masterPowerGuideMesh == null) {
			if (masterPowerGuideMeshPrefab != null) {
				_masterPowerGuideMesh = masterPowerGuideMeshPrefab;
			} else {
				_masterPowerGuideMesh = new Mesh();
				_masterPowerGuideMesh.name = "masterPowerGuideMesh";
			}
		}
	}

	void InitSecondaryGuideMesh() {
		if (_secondaryGuideMesh == null) {
			_secondaryGuideMesh = new Mesh();
			_secondaryGuideMesh.name = "secondaryGuideMesh";
		}
	}

	#endregion

	#region public methods

	/// <summary>
	/// With an empty path nothing is drawn and useSecondaryMesh stays false, so the slide effect
	/// and super-guide sound are switched off below.
	/// </summary>
	public void DrawGuideForPath(List<SexyVector2> simulationPath, float offset, List<SexyVector2> collisionPoints, bool pathContainsSlide) {
		bool guidePathShown = simulationPath.Count > 0;
		bool useSecondaryMesh = false;

		if (guidePathShown) {
			BoardManager boardManager = Managers.boardManager;
			useSecondaryMesh = boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.BJORN) ||
				boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.EVIL_BJORN);

			bool isBossControllingShooter = Managers.bossBattleManager.isBossControllingShooter;
			MasterPowersManager masterPowerManager = Managers.masterPowersManager;
			MasterPower activePower = masterPowerManager.currentMasterPower;

			// BJORN is excluded because its guide is the super guide handled in the next branch.
			if (!isBossControllingShooter && activePower.IsActive() && activePower.useCustomGuide && 
			    activePower.masterPowerID != MasterPowersManager.MasterPowerID.BJORN) {
				// any super guide is drawn first just for the secondary to fall in line
				if (useSecondaryMesh) {
					DrawSuperGuide(simulationPath, collisionPoints, pathContainsSlide);
				}

				// Index of the first collision on the path, or the last index when there is none.
				int firstCollisionIndex = GetFirstCollisionPathIndex(simulationPath, collisionPoints);

				// Sonic scream keeps the dashed guide underneath unless the super guide is already
				// showing.
				if (activePower.masterPowerID == MasterPowersManager.MasterPowerID.SONIC_SCREAM) {
					if (!useSecondaryMesh) {
						DrawNormalGuide(simulationPath, offset);
					}

					DrawSonicWaveGuide(simulationPath, firstCollisionIndex, useSecondaryMesh);
				} else {
					GuideParams guideParams = activePower.customGuideParams;
					DrawMeshGuide(guideParams, simulationPath, collisionPoints, 0, firstCollisionIndex, useSecondaryMesh);
				}
			} else if (useSecondaryMesh) {
				DrawSuperGuide(simulationPath, collisionPoints, pathContainsSlide);
			} else {
				DrawNormalGuide(simulationPath, offset);
			}
		}

		// if there's an emitter and bjorn is putting it out
		if (_slideGuideEffect != null) {
			bool isSlideGuideEffectActive = (guidePathShown && useSecondaryMesh && pathContainsSlide);
			if (isSlideGuideEffectActive != _isSlideGuideEffectActive) {
				_isSlideGuideEffectActive = isSlideGuideEffectActive;
				// Clearing before deactivating stops old particles from reappearing when the
				// effect is next enabled.
				if (!isSlideGuideEffectActive) {
					_slideGuideEffect.particleSystem.Clear();
				}

				_slideGuideEffect.SetActive(isSlideGuideEffectActive);
				Managers.soundManager.BjornSlideGuide(_isSlideGuideEffectActive);
			}
		}

		// The sound manager is told only when the super-guide state flips, not every frame.
		if (_isSuperGuideActive != useSecondaryMesh) {
			_isSuperGuideActive = useSecondaryMesh;
			Managers.soundManager.SuperGuideActive(_isSuperGuideActive);
		}
	}

	/// <summary>
	/// _isSonicBallShot also makes DrawSonicWaveGuide return early, so the aiming wave is hidden
	/// while the shot guide plays.
	/// </summary>
	void Update() {
		_isSonicBallShot = Time.time < _sonicGuideEndTime;

		if (_isSonicBallShot) {
			DrawSonicWaveBallShot();
		}
	}

	
	#endregion
	
	#region private methods
	private void DrawMeshGuide(GuideParams guideParams, List<SexyVector2> path, List<SexyVector2> collisionPoints, int startIndex, int stopIndex, bool useSecondaryMesh = false) {
		DrawMeshGuide(guideParams.guideWidth, guideParams.guideHeight, guideParams.guideSpeed, guideParams.guideMaterial, path, collisionPoints, startIndex, stopIndex, useSecondaryMesh);
	}
	
	private void DrawMeshGuide(float guideWidth, float guideHeight, float guideSpeed, Material guideMaterial, List<SexyVector2> path, List<SexyVector2> collisionPoints, int startIndex, int stopIndex, bool useSecondaryMesh = false) {
		int pathLength = path.Count;

		// A mesh path needs at least one segment, so paths with fewer than two points draw
		// nothing.
		if (pathLength < 2) {
			return;
		}

		_meshParams.width = guideWidth;
		_meshParams.height = guideHeight;
		// Growing with time, this offset scrolls the texture along the guide.
		_meshParams.initialYTextureOffset = Time.timeSinceLevelLoad * guideSpeed;
		_meshParams.collisionPoints = collisionPoints;
		_meshParams.path = path;
		_meshParams.startIndex = startIndex;
		_meshParams.stopIndex = stopIndex;

		DrawMeshGuide(_meshParams, guideMaterial, useSecondaryMesh);
	}

	private void DrawMeshGuide(MeshUtil.PathMeshCreationParams meshParams, Material guideMaterial, bool useSecondaryMesh = false) {
		Mesh guideMesh = null;
		float zCoordinate = guideRectZCoordinate;
		
		if (useSecondaryMesh) {
			InitSecondaryGuideMesh();
			guideMesh = _secondaryGuideMesh;
			// The secondary mesh sits at secondaryGuideZOffset from the primary, so the super
			// guide and another custom guide can be drawn together.
			zCoordinate += secondaryGuideZOffset;
		} else {
			InitMasterPowerGuideMesh();
			guideMesh = _masterPowerGuideMesh;
		}
		
		MeshUtil.CreateMeshFromPath(meshParams, ref guideMesh);

		// Identity rotation and unit scale, so path coordinates become world x/y directly and only
		// z is set.
		Vector3 pos = new Vector3(0, 0, zCoordinate);
		Quaternion rot = Quaternion.identity;
		Vector3 size = Vector3.one;

		_matrix.SetTRS(pos, rot, size);
		Graphics.DrawMesh(guideMesh, _matrix, guideMaterial, gameObject.layer);
	}
	
	/// <summary>
	/// EVIL_BJORN also uses BJORN's guide parameters. The slide material replaces the guide
	/// material when the path has a slide, and the slide effect is instantiated once, on first
	/// need.
	/// </summary>
	private void DrawSuperGuide(List<SexyVector2> simulationPath, List<SexyVector2> collisionPoints, bool pathContainsSlide, bool useSecondaryMesh = false) {
		if(pathContainsSlide && (_slideGuideEffect == null) && masterPowerGuideMeshPrefab != null) {
			//only create the guide effect when it is first needed.
			_slideGuideEffect = (GameObject) Instantiate(masterPowerEffectPrefab);
			_slideGuideEffect.transform.parent = transform;
			_slideGuideEffect.transform.position = Vector3.zero;
			
		}
		
		MasterPower bjornPower = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.BJORN);
		GuideParams guideParams = bjornPower.customGuideParams;
		
		DrawMeshGuide(guideParams.guideWidth, guideParams.guideHeight, guideParams.guideSpeed, pathContainsSlide ? slideGuideMaterial : guideParams.guideMaterial, simulationPath, collisionPoints, 0, simulationPath.Count - 2, useSecondaryMesh);
	}

	/// <summary>
	/// Points are compared by exact float equality, so a collision point counts only if it is one
	/// of the path's own points.
	/// </summary>
	private int GetFirstCollisionPathIndex(List<SexyVector2> path, List<SexyVector2> collisionPoints) {
		int length = path.Count;

		if (collisionPoints.Count > 0) {
			SexyVector2 collisionPoint = collisionPoints[0];

			for (int i = 0; i < length; i++) {
				SexyVector2 point = path[i];

				if (point.x == collisionPoint.x && point.y == collisionPoint.y) {
					return i;
				}
			}
		}

		// if no collisions found, return the end of the path
		return length - 1;
	}

	/// <summary>
	/// Builds a three-leg path: shot start, first collision, then the bucket, with points filled in
	/// between. When the bucket is below the floor, a fixed microphone height from SonicScream is
	/// used instead.
	/// </summary>
	private void DrawSonicWaveGuide(List<SexyVector2> simulationPath, int firstCollisionIndex, bool useSecondaryMesh) {
		if (_isSonicBallShot) {
			return;
		}

		SonicScream sonicScream = (SonicScream) Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.SONIC_SCREAM);
		
		GuideParams guideParams = sonicScream.customGuideParams;

		Vector3 bucketPos = Managers.objectRegistry.bucket.transform.position;
		float boardY = Managers.boardManager.floorY;

		if (bucketPos.y < boardY) {
			bucketPos.y = sonicScream.hiddenBucketMicrophoneYPosition;
		}

		SexyVector2 simPathStart = simulationPath[0];
		SexyVector2 simPathCollisionPoint = simulationPath[firstCollisionIndex];
		SexyVector2 bucketPosition = new SexyVector2(bucketPos.x, bucketPos.y);

		if (_sonicPath == null) {
			_sonicPath = new List<SexyVector2>();
			_sonicCollisions = new List<SexyVector2>();
		}

		_sonicPath.Clear();
		_sonicPath.Add(simPathStart);

		// Spacing is capped at 1, so taller guide textures do not thin out the path points.
		float sonicPointSpacing = Mathf.Min(guideParams.guideHeight, 1.0f);
		AddExtraSonicPoints(simPathStart, simPathCollisionPoint, sonicPointSpacing);

		_sonicPath.Add(simPathCollisionPoint);
		
		AddExtraSonicPoints(simPathCollisionPoint, bucketPosition, sonicPointSpacing);

		_sonicPath.Add(bucketPosition);

		_sonicCollisions.Clear();
		_sonicCollisions.Add(simPathCollisionPoint);

		// Only the collision point is passed as a collision, marking the bend between the two
		// legs.
		DrawMeshGuide(guideParams, _sonicPath, _sonicCollisions, 0, _sonicPath.Count - 1, useSecondaryMesh);
	}

	private void DrawSonicWaveBallShot() {
		MasterPower sonicScream = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.SONIC_SCREAM);
		GuideParams guideParams = (sonicScream as SonicScream).ballShotGuideParams;

		DrawMeshGuide(guideParams, _sonicPath, _sonicCollisions, 0, _sonicPath.Count - 1);
	}

	/// <summary>
	/// Update compares Time.time against this end time each frame to decide whether to keep drawing
	/// the shot guide.
	/// </summary>
	public void ActivateSonicBallShot(float duration) {
		_sonicGuideEndTime = Time.time + duration;
		_isSonicBallShot = true;
	}

	private void AddExtraSonicPoints(SexyVector2 p0, SexyVector2 pN, float pointSpacing) {
		SexyVector2 direction = pN - p0;
		float distance = direction.Magnitude();
		float numPointsToAdd = distance / pointSpacing;
		// Dividing by the point count gives steps of exactly pointSpacing: distance 3.5 with
		// spacing 1 adds points at 1, 2 and 3, and leaves out both ends.
		SexyVector2 stepVec = direction / numPointsToAdd;

		// offset by 1 to skip the first point
		for (int i = 1; i < numPointsToAdd; i++) {
			_sonicPath.Add(p0 + ((float) i * stepVec));
		}
	}
	
	/// <summary>
	/// Lays dashes guideRectHeight long, separated by gaps guideRectSeparation long, along the
	/// path. offset shifts the pattern so it can animate. The loops below wrap it into (0, sep +
	/// height]: with sep 0.5 and height 1, offset -0.2 becomes 1.3 and 3.4 becomes 0.4.
	/// </summary>
	private void DrawNormalGuide(List<SexyVector2> simulationPath, float offset) {
		_rectangles.Clear();
		
		Vector3 start = Vector3.zero;
		Vector3 end = Vector3.zero;
		bool hasStart = false;
		
		float dist = offset;
		
		while (dist <= 0) {
			dist += guideRectSeparation + guideRectHeight;
		}
		while (dist > guideRectSeparation + guideRectHeight) {
			dist -= guideRectSeparation + guideRectHeight;
		}
		
		int simulationPathLength = simulationPath.Count;
		
		float distToEnd = 0;
		
		// prev starts at the first point, so the first step has zero length.
		Vector3 prev = simulationPath[0].ToUnityVec();
		
		for (int i = 0; i < simulationPathLength; i++) {
			SexyVector2 bueno = simulationPath[i];
			
			Vector3 current = bueno.ToUnityVec();
			Vector3 direction = current - prev;
			float distBetweenPoints = direction.magnitude;

			distToEnd += distBetweenPoints;
			dist += distBetweenPoints;
			
			// A dash starts once the gap is covered, stepped back along the segment by the
			// overshoot.
			if (dist >= guideRectSeparation && !hasStart) {
				float extraDist = dist - guideRectSeparation;
				start = current - direction * (extraDist / distBetweenPoints);
				
				// On the first point the segment length is zero, so the dash starts exactly there
				// instead of dividing by zero.
				if (i == 0) {
					start = current;
				}
				
				hasStart = true;
				dist = extraDist;
			}
			
			// Ends the dash at its exact length along the segment, keeping the overshoot in dist
			// for the next gap. Colour follows the distance travelled; Color.Lerp clamps beyond
			// guideDistanceToEndColor.
			if (hasStart && i != 0 && dist >= guideRectHeight) {
				float extraDist = dist - guideRectHeight;
				end = current - direction * (extraDist / distBetweenPoints);

				Color pointColor = Color.Lerp(guideStartColor, guideEndColor, distToEnd / guideDistanceToEndColor);
				AddPartOfGuide(start, end, guideRectWidth, pointColor);
				
				hasStart = false;
				dist -= guideRectHeight;
			}
			
			prev = current;
		}
		
		// we have an unfinished edge...
		if (hasStart) {
			// A dash still open at the path's end is closed at the last point.
			end = prev;

			Color pointColor = Color.Lerp(guideStartColor, guideEndColor, distToEnd / guideDistanceToEndColor);
			AddPartOfGuide(start, end, guideRectWidth, pointColor);
		}

		InitSecondaryGuideMesh();

		Mesh mesh = _secondaryGuideMesh;
		// Every dash is merged into the secondary mesh from squareMesh copies, so the whole guide
		// is one draw call.
		MeshUtil.CreateMeshFromRectangles(ref squareMesh, ref _rectangles, ref mesh);

		Vector3 position = new Vector3(0, 0, guideRectZCoordinate);
		Quaternion rotation = Quaternion.identity;
		Vector3 meshScale = Vector3.one;
		_matrix.SetTRS(position, rotation, meshScale);
		// The block is cleared before each draw so only the white tint is applied.
		ResetGuideMaterialProperty();
		_guideMaterialProperty.AddColor(_guideMaterialPropertyTintTag, Color.white);
		Graphics.DrawMesh(mesh, _matrix, material, gameObject.layer, null, 0, _guideMaterialProperty);
	}
	
	protected void AddPartOfGuide(Vector3 startRect, Vector3 endRect, float rectWidth, Color color) {
		Vector3 length = endRect - startRect;
		
		// Dashes shorter than 0.1 units (squared length under 0.01), or with NaN ends, are
		// skipped.
		if (length.sqrMagnitude < 0.01f || float.IsNaN(length.x) || float.IsNaN(length.y)) {
			return;
		}
		
		Vector3 middle = (endRect + startRect) * 0.5f + Vector3.forward * guideRectZCoordinate;

		// Rotates the mesh's up axis onto the dash direction; the scale stretches x to the width
		// and y to the dash length.
		Quaternion rotation = Quaternion.FromToRotation(Vector3.up, endRect - startRect);
		Vector3 scale = new Vector3(rectWidth, length.magnitude, 1);
		_matrix.SetTRS(middle, rotation, scale);

		MeshUtil.RectangleParams rect;
		rect.color = color;
		rect.matrix = _matrix;
		
		_rectangles.Add(rect);
	}

	/// <summary>
	/// The block and property ID are created on first use and reused afterwards.
	/// </summary>
	private void ResetGuideMaterialProperty() {
		if (_guideMaterialProperty == null) {
			_guideMaterialProperty = new MaterialPropertyBlock();
			_guideMaterialPropertyTintTag = Shader.PropertyToID("_TintColor");
		}
		
		_guideMaterialProperty.Clear();
	}
	#endregion
}
