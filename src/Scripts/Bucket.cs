/*
 * Moves the catch bucket from side to side on a sine path and copies each position into a polygon
 * shape in the physics world. It also lets the player take over and drag the bucket along x. The
 * outlines are static lists in unit proportions: x runs from 0 to 1 across the bucket and y runs
 * downward in negative units. TransformPoints scales these by the back sprite's rendered size and
 * also records the inner box that ContainsPhysShape tests. Game-data tunables and A/B test
 * variables can widen the bucket or change its speed. After a width change the shape is set to
 * null and MarkDirty is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bucket : PegglePhysicsComponent, ABTestable
{
    public const float DeactivateTweenTime = 1f;

    private const string ABTestVariableBucketSpeedMultiplier = "bucket_speed_multiplier";
    private const string ABTestVariableBucketScale = "bucket_scale";

    private const float MinBucketSpeedMultiplier = 0f;
    private const float MinBucketScale = 0.1f;

    /// <summary>
    /// For example, 0.12 with a bucket 2 units wide puts each lip 0.24 units in from its side.
    /// </summary>
    private const float _lipOffsetProportion = 0.12f; // proportion of width from the sides of the peggle board (single side)

    public GameObject coverSprite;
    public GameObject textPlacement;
    public GameObject glowEffectPrefab;

    public GameObject bucket_sprite_front;
    public GameObject bucket_sprite_back;
    public GameObject bucket_cover;
    public GameObject bucketRoot;
    public tk2dSprite masterPowerCustomSprite;

    /// <summary>
    /// Half-range, in board-scaled units, that SetPositionX clamps the dragged bucket to.
    /// </summary>
    public float draggableRange;

    /// <summary>
    /// This timer is actually used to determine movement, not a measurement of seconds.
    /// It's cleanest if they are the same thing, of course, but it doesn't have to be like that...
    /// </summary>
    protected float timer = 0;

    public float movementAmplitude = 5.0f;
    public float movementFrequency = 1.0f;

    public bool isOpen = true;
    private bool _activated = true;
    private bool paused = false;

    /// <summary>
    /// Multiplies dt before it is added to timer, so 2 runs the sine path twice as fast. It is set
    /// by the speed A/B test variable.
    /// </summary>
    private float _movementScale = 1f;

    /// <summary>
    /// Resting local y recorded in Start; GoAway and ComeBack move the bucket relative to it.
    /// </summary>
    private float _originalYPosition;

    private float _originalSpriteFrontZPosition;

    public GameObject draggableBucketRoot;
    public GameObject manuallyControlledHandle;
    public GameObject rocketPreview;
    /// <summary>
    /// Inner catch box, stored as (min, max) offsets from the bucket's position. TransformPoints
    /// fills them and ContainsPhysShape reads them.
    /// </summary>
    protected SexyVector2 innerXOffsets;
    protected SexyVector2 innerYOffsets;
    /// <summary>
    /// These outlines are shared by every bucket and are only scaled into new lists, never changed
    /// in place.
    /// </summary>
    protected static List<SexyVector2> openBucketPoints = new List<SexyVector2>();
    protected static List<SexyVector2> closedBucketPoints = new List<SexyVector2>();
    protected static List<SexyVector2> insideOfBucket = new List<SexyVector2>();
    protected static List<SexyVector2> draggableBucketPoints = new List<SexyVector2>();
    private bool _isManuallyControlled;
    private Vector3 _manuallyControlledHandleStartingScale;

    public override PeggleSerializable.SerializableType serializableType
    {
        get { return PeggleSerializable.SerializableType.NotSerializable; }
    }

    static Bucket()
    {
        // Open outline: outer walls drop to -6, lips sit at x 0.12 and 0.88 between y -0.3 and -1,
        // and the inner floor runs at y -5 from x 0.18 to 0.82.
        openBucketPoints.Add(new SexyVector2(0f, -6f));
        openBucketPoints.Add(new SexyVector2(0f, -1f));
        openBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -0.3f));
        openBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -0.65f));
        openBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -1f));
        openBucketPoints.Add(new SexyVector2(0.18f, -5f));
        openBucketPoints.Add(new SexyVector2(0.82f, -5f));
        openBucketPoints.Add(new SexyVector2(0.88f, -1f));
        openBucketPoints.Add(new SexyVector2(0.88f, -0.65f));
        openBucketPoints.Add(new SexyVector2(0.88f, -0.3f));
        openBucketPoints.Add(new SexyVector2(1f, -1f));
        openBucketPoints.Add(new SexyVector2(1f, -6f));

        // Closed outline: the same outer walls, but the top is bridged straight across at y -0.3
        // from lip to lip, so nothing can fall in.
        closedBucketPoints.Add(new SexyVector2(0f, -6f));
        closedBucketPoints.Add(new SexyVector2(0f, -1f));
        closedBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -0.3f));
        closedBucketPoints.Add(new SexyVector2(1f - _lipOffsetProportion, -0.3f));
        closedBucketPoints.Add(new SexyVector2(1f, -1f));
        closedBucketPoints.Add(new SexyVector2(1f, -6f));

        // Draggable outline: the outer walls rise to y 0.5 and the lip tops at -0.3 are left out,
        // which leaves taller sides while the player moves the bucket.
        draggableBucketPoints.Add(new SexyVector2(0f, -6f));
        draggableBucketPoints.Add(new SexyVector2(0f, 0.5f));
        draggableBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -0.65f));
        draggableBucketPoints.Add(new SexyVector2(_lipOffsetProportion, -1f));
        draggableBucketPoints.Add(new SexyVector2(0.18f, -5f));
        draggableBucketPoints.Add(new SexyVector2(0.82f, -5f));
        draggableBucketPoints.Add(new SexyVector2(0.88f, -1f));
        draggableBucketPoints.Add(new SexyVector2(0.88f, -0.65f));
        draggableBucketPoints.Add(new SexyVector2(1f, 0.5f));
        draggableBucketPoints.Add(new SexyVector2(1f, -6f));
    }

	protected override void Awake()
	{
        base.Awake();

        // Scales only the x axis; a null tunable value leaves the width at 1x.
        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            float? bucketScale;
            GameDataTunables.GetBucketScale(Managers.boardManager.levelDescriptiveName, out bucketScale);
            Vector3 newScale = _transform.localScale;
            newScale.x *= (bucketScale != null && bucketScale != null) ? bucketScale.Value : 1f;
            _transform.localScale = newScale;
            
            // The existing polygon was built at the old width, so it is dropped here.
            _physShape = null;
            MarkDirty();
        }
        
        SharedManagers.abTestManager.RegisterTestable (this);
        
        // The drag handle starts hidden at zero scale. Its real scale is saved so
        // SetManuallyControlled can tween it back up to that size.
        manuallyControlledHandle.SetActive(false);
        _manuallyControlledHandleStartingScale = manuallyControlledHandle.transform.localScale;
        manuallyControlledHandle.transform.localScale = Vector3.zero;
	}

	protected override void OnDestroy()
	{
        base.OnDestroy();
        
        SharedManagers.abTestManager.UnregisterTestable (this);
	}

	public void Start()
    {
        // Must run before any GoAway or ComeBack call, since both position the bucket relative to
        // this value.
        _originalYPosition = gameObject.transform.localPosition.y;
        if (isOpen)
        {
            bucket_cover.SetActive(false);
        }
        else
        {
            bucket_cover.SetActive(true);
        }
        
        // bugfix - if component is created before the sprite gameObject,
        // particles will appear behind the bucket.
        // move the sprite behind the particle, but make sure to move it back once we're done.
        var frontTransform = bucket_sprite_front.transform;
        var localPosition = frontTransform.localPosition;
        _originalSpriteFrontZPosition = localPosition.z;
        // Puts the front sprite 0.01 behind the back sprite until the board reaches ReadyToShoot,
        // when OnStateChanged restores the saved z.
        localPosition.z = bucket_sprite_back.transform.localPosition.z - 0.01f;
        frontTransform.localPosition = localPosition;

        Managers.boardManager.OnStateChanged += OnStateChanged;
        
        UpdateBucketEnabled();
    }

    public void SetBucketPaused(bool pauseBucket) {
        paused = pauseBucket;
    }

    private void OnStateChanged(BoardManager.State currentState)
    {
        // bugfix - if component is created before the sprite gameObject,
        // particles will appear behind the bucket.
        // move the sprite behind the particle, but make sure to move it back once we're done.
        if (currentState == BoardManager.State.ReadyToShoot)
        {
            var frontTransform = bucket_sprite_front.transform;
            var localPosition = frontTransform.localPosition;
            localPosition.z = _originalSpriteFrontZPosition;
            frontTransform.localPosition = localPosition;

            // The handler removes itself, so the z is restored only once per Start.
            Managers.boardManager.OnStateChanged -= OnStateChanged;
        }
    }
    
    public void UpdateBucketEnabled()
    {
        if (Managers.boardManager.isBucketEnabled == false)
        {
            GoAway();
        }
        else
        {
            ComeBack();
        }
    }

    public void GoAway()
    {
        // Drops the bucket 10 units below its resting height; x and z are kept.
        var localPosition = gameObject.transform.localPosition;
        gameObject.transform.localPosition = new Vector3(localPosition.x, _originalYPosition - 10f, localPosition.z);
    }

    public void ComeBack()
    {
        var localPosition = gameObject.transform.localPosition;
        gameObject.transform.localPosition = new Vector3(localPosition.x, _originalYPosition, localPosition.z);

    }

    public void PunchGlow()
    {
        Managers.effectManager.PlayParticleEffect(glowEffectPrefab, transform.position, null, transform);
    }

    /// <summary>
    /// A null or empty name shows the custom sprite object with whatever sprite it already holds.
    /// </summary>
    public void ShowCustomSprite( string customSpriteName = null )
    {
        if( !string.IsNullOrEmpty ( customSpriteName ) )
        {
            masterPowerCustomSprite.SetSprite(customSpriteName);
        }
        masterPowerCustomSprite.gameObject.SetActive( true );
        bucketRoot.SetActive( false );
    }

    public void RestoreOriginalSprite()
    {
        masterPowerCustomSprite.gameObject.SetActive( false );
        bucketRoot.SetActive( true );
    }

    protected override void Update()
    {
    }

    /// <summary>
    /// Does nothing while deactivated or dragged; the drag code sets x directly through
    /// SetPositionX instead.
    /// </summary>
    public void PhysicsUpdate(float dt = 1.0f)
    {
        if (!_activated || _isManuallyControlled)
            return;
        
		float absoluteTime = timer;

		// x = boardScale * amplitude * sin(2π * frequency * timer). With scale 1, amplitude 5,
		// frequency 1 and timer 0.25, this gives x = 5, the right edge of the swing.
		float posX = Managers.boardManager.boardScale * movementAmplitude * (float)Math.Sin(2 * Mathf.PI * movementFrequency * absoluteTime);

		Vector3 oldPos = _transform.position;
		Vector3 newPos = new Vector3(posX, oldPos.y, oldPos.z);
		_transform.position = newPos;

        if (_physShape != null)
        {
			PhysShapePoly poly = (PhysShapePoly)_physShape;
			poly.SetPos(UnityToSexyVec(newPos));

			// Velocity uses the cosine term, amplitude * 2π * frequency * cos(...). At timer 0
			// with amplitude 5 and frequency 1, this is about 31.4, the fastest point of the
			// swing.
			float velocityX = movementAmplitude * 2 * Mathf.PI * movementFrequency * (float)Math.Cos(2 * Mathf.PI * movementFrequency * absoluteTime);
			poly.SetVelocity(velocityX, 0);
        }

        // While paused, the bucket is still placed at the current timer value, but the timer does
        // not advance, so it holds still.
        if (!paused)
        {
            timer += dt * _movementScale;
        }
	}

    /// <summary>
    /// Converts unit points into physics-space offsets from the bucket's centre, using the back
    /// sprite's world-space bounds as the size.
    /// </summary>
    protected List<SexyVector2> TransformPoints(List<SexyVector2> points)
    {
        List<SexyVector2> transformedPoints = new List<SexyVector2>(points.Count);
        
		MeshRenderer renderer = bucket_sprite_back.GetComponent<MeshRenderer>();
		
		float width = renderer.bounds.extents.x * 2f;
		float height = renderer.bounds.extents.y * 2f;
		
		for (int i = 0; i < points.Count; i++)
		{
			SexyVector2 newPoint = points[i];
			
			// Subtracting (0.5, -0.5) centres x and shifts y up by half a unit. With a width of 2
			// and a height of 1, the point (0, -6) becomes (-0.5, -5.5) and then (-1, -5.5).
			newPoint -= new SexyVector2(0.5f, -0.5f);
			
			newPoint = new SexyVector2(newPoint.x * width, newPoint.y * height);
			
			transformedPoints.Add(newPoint);
		}

        // These are the same transform applied to x from 0.12 to 0.88 and y from -5 to -1. That is
        // the span from lip to lip and from the floor up to the lip bottoms.
        innerXOffsets = new SexyVector2(-0.38f * width, 0.38f * width);
        innerYOffsets = new SexyVector2(-4.5f * height, -0.5f * height);
		
		return transformedPoints;
    }

    /// <summary>
    /// Only the shape's centre is tested, and the box edges count as inside. The box must already
    /// have been set by TransformPoints.
    /// </summary>
    public bool ContainsPhysShape(PhysShape physShape)
    {
        SexyVector2 shapePos = physShape.GetPos();

        float minX = innerXOffsets.x + this.transform.position.x;
        float maxX = innerXOffsets.y + this.transform.position.x;
        float minY = innerYOffsets.x + this.transform.position.y;
        float maxY = innerYOffsets.y + this.transform.position.y;

        bool res = ((minX <= shapePos.x && shapePos.x <= maxX) &&
                    (minY <= shapePos.y && shapePos.y <= maxY));
        return res;
    }

    protected override void CreatePhysicsObject(PhysWorld world)
    {
        // The first call builds a new polygon. Later calls re-add the existing polygon to the
        // world, keeping the outline chosen when it was built.
        if (_physShape == null)
        {
            _physShape = world.CreateShape_Poly(false);
            _physShape.SetUserData(this);

            // Dragging takes priority over the open or closed state when the outline is chosen.
            List<SexyVector2> points = _isManuallyControlled ? draggableBucketPoints : (isOpen ? openBucketPoints : closedBucketPoints);
            ((PhysShapePoly)_physShape).InitFromPoints(TransformPoints(points));
        }
        else
        {
            world.AddShape(_physShape);
        }
        
        _physShape.SetPos(UnityToSexyVec(_transform.position));
    }
    
    public void Deactivate()
    {
        // Clearing this flag stops PhysicsUpdate from moving the bucket.
        _activated = false;
        
        PhysWorld world = Managers.physLibManager.GetWorld();
        if (world != null)
            world.RemoveShape(_physShape);
        
        Hashtable args = new Hashtable();
        // Slides the bucket 2 board-scaled units down in local space over DeactivateTweenTime.
        // iTween then calls OnDeactivateTweenComplete on this object to hide it.
        args.Add("y", -2 * Managers.boardManager.boardScale);
        args.Add("space", Space.Self);
        args.Add("time", DeactivateTweenTime);
        args.Add("oncomplete", "OnDeactivateTweenComplete");
        args.Add("oncompletetarget", gameObject);
        iTween.MoveBy(gameObject, args);
    }
    
    void OnDeactivateTweenComplete()
    {
        gameObject.SetActive(false);
    }

    public void SetManuallyControlled(bool isManuallyControlled)
    {
        if (_isManuallyControlled == isManuallyControlled)
        {
            return;
        }
        
        _isManuallyControlled = isManuallyControlled;
        
        // Runs after the flag is updated, so the rebuilt shape uses the draggable outline when
        // dragging starts and the normal outline when it ends.
        RebuildPhysics();
        
        const float TweenInOutTime = 0.3f;
        if (_isManuallyControlled)
        {
            draggableBucketRoot.SetActive(true);
            bucketRoot.SetActive(false);
            
            manuallyControlledHandle.SetActive(true);
            // The handle starts growing 0.2 s in, which is near the end of the 0.3 s slide that
            // centres the bucket at x 0.
            Hashtable handleTweenInArgs = new Hashtable
            {
                { "x", _manuallyControlledHandleStartingScale.x },
                { "y", _manuallyControlledHandleStartingScale.y },
                { "z", _manuallyControlledHandleStartingScale.z },
                { "delay", TweenInOutTime - 0.1f },
                { "time", 1.4f },
                { "easetype", iTween.EaseType.easeOutElastic },
            };
            iTween.ScaleTo(manuallyControlledHandle, handleTweenInArgs);
            
            Vector3 bucketNewPosition = new Vector3(0, transform.position.y, transform.position.z);
            iTween.MoveTo(gameObject, bucketNewPosition, TweenInOutTime);

            if (_physShape != null)
            {
                PhysShapePoly poly = (PhysShapePoly)_physShape;
                // PhysicsUpdate is skipped while dragging, so the last swing velocity would
                // otherwise stay on the shape.
                poly.SetVelocity(0, 0);
                poly.EnsureLines();
            }
        }
        else
        {
            // After the handle has shrunk to zero, onManuallyControlledHandleScaleDownComplete
            // swaps the draggable sprites back for the normal ones.
            Hashtable handleTweenOutArgs = new Hashtable
            {
                { "x", 0f },
                { "y", 0f },
                { "z", 0f },
                { "time", 0.5f },
                { "easetype", iTween.EaseType.easeInBack },
                { "oncomplete", "onManuallyControlledHandleScaleDownComplete" },
                { "oncompletetarget", gameObject },
            };
            iTween.ScaleTo(manuallyControlledHandle, handleTweenOutArgs);

            float boardRange = Managers.boardManager.boardScale * movementAmplitude;
            Vector3 pos = transform.position;
            // Clamping to the swing range keeps the Asin argument below within -1 to 1.
            pos.x = Mathf.Clamp(pos.x, -boardRange, boardRange);
            transform.position = pos;
            // Sets timer so the sine path resumes from the current x. For example, with x 2.5,
            // scale 1, amplitude 5 and frequency 1, Asin(0.5) = π/6 gives a timer of 1/12, about
            // 0.083. Asin returns values from -π/2 to π/2, so the swing resumes on the part of the
            // wave where x is rising.
            timer = (float)Math.Asin(transform.position.x / (Managers.boardManager.boardScale * movementAmplitude)) / (2 * Mathf.PI * movementFrequency);
        }
    }
    
    private void RebuildPhysics()
    {
        // Setting the shape to null makes CreatePhysicsObject build a new polygon instead of
        // re-adding the old one.
        Managers.physLibManager.GetWorld().RemoveShape(_physShape);
        _physShape = null;
        
        CreatePhysicsObject(Managers.physLibManager.GetWorld());
    }

    void onManuallyControlledHandleScaleDownComplete()
    {
        draggableBucketRoot.SetActive(false);
        bucketRoot.SetActive(true);
    }
    
    public void SetPositionX(float posX)
    {
        // For example, with board scale 1 and draggableRange 4, a request for x 6 is clamped to 4.
        float halfWallWidth = Managers.boardManager.boardScale * draggableRange;
        float newPosX = Mathf.Clamp(posX, -halfWallWidth, halfWallWidth);
        Vector3 pos = transform.position;
        pos.x = newPosX;
        transform.position = pos;
        
        if (_physShape != null)
        {
            PhysShapePoly poly = (PhysShapePoly)_physShape;
            poly.SetPos(UnityToSexyVec(transform.position));
            // The polygon is moved along with the transform, so collisions match the dragged
            // position.
            poly.EnsureLines();
        }
    }
    
    public void SetCollidable(bool collidable)
    {
        _physShape.SetCollidable(collidable);
    }
	
	//--------------------------------------------------
	#region ABTestable Implementation
	//--------------------------------------------------

	/// <summary>
	/// We don't need a resource id - since this class is specified on the board, we can just listen for the assets to be downloaded.
	/// </summary>
	/// <returns>The AB test resource ID.</returns>
	public string GetABTestResourceID()
	{
		return null;
	}
	
	/// <summary>
	/// Applies A/B test variables that match this object.
	/// </summary>
	/// <param name="variables">A list of key/value pairs for a specific object.</param>
	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		IEnumerator<string> keyEnumerator = variables.Keys.GetEnumerator ();
		while (keyEnumerator.MoveNext ()) 
		{
			string currentKey = keyEnumerator.Current;
			string currentValueString = variables[currentKey];
			
			// Unrecognised keys are ignored.
			switch (currentKey)
			{
			case ABTestVariableBucketSpeedMultiplier:
				// The parsed value is written straight into _movementScale through ref, with 0
				// passed as the minimum.
				ABTestManager.TryConvertValueAbsolute (valueString: currentValueString, defaultValue: ref _movementScale, minValue: MinBucketSpeedMultiplier);
				break;
			case ABTestVariableBucketScale:
				// Starts at 1, so if the parse fails the width is left unchanged.
				float newBucketScale = 1f;
				bool success = ABTestManager.TryConvertValueAbsolute (valueString: currentValueString, defaultValue: ref newBucketScale, minValue: MinBucketScale);
				if (success)
				{
					Vector3 newScale = _transform.localScale;
					// This multiplies the current width, so it compounds with any tunable scale
					// from Awake. For example, a tunable of 1.2 and a test value of 1.5 give 1.8
					// times the original width.
					newScale.x *= newBucketScale;
					_transform.localScale = newScale;
					
					_physShape = null;
					MarkDirty();
				}
				break;
			}
		}
	}

	#endregion
}
