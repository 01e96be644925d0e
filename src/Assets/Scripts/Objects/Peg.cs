/*
 * Drives one peg or brick on a board: it turns its Unity collider into a size and a PhysWorld
 * shape, tracks touched, removed and layered-armor state, and reacts to ball collisions by peeling
 * armor or marking itself touched and telling the peg manager. Pegs get a circle shape, while
 * bricks on a curve, oval or circle path get a six-segment strip mesh whose outline also becomes
 * the brick's collision polygon. Start caches components and must run before sprite, mesh and
 * physics work, so UpdateType and RebuildIfBrick call it on demand. Armor changes go through
 * SetArmored, which updates the sprite and flags physics properties for the next Update. Serialize
 * and Deserialize share one fixed field order, and Deserialize re-runs post-start setup when the
 * peg has already started.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;

/// <summary>
/// Awake, Start and Update also run in the editor, so runtime-only work such as pools and board
/// scale sits behind Application.isPlaying checks.
/// </summary>
[ExecuteInEditMode]
public class Peg: PegglePhysicsComponent {
    /// <summary>
    /// A hit from the same shape inside this window after an armor layer breaks is not counted as a
    /// new hit, and Update clears _wasArmored once the window has passed.
    /// </summary>
    const float WasArmoredDelay = 0.25f; //delay for the first collision after the peg loses armor
    /// <summary>
    /// Serves both as the z push that puts explosions in front of pegs and as the threshold below
    /// which a circle path's peg spacing counts as zero in BuildBrickOnCircle.
    /// </summary>
    const float SmallZOffset = .01f;
    /// <summary>
    /// Capacity set on the armor-burst effect pool when a peg is armored at Awake during play.
    /// </summary>
    const int _armorEffectPoolSize = 10;

    [SerializeField]
    private Peg.Type _type;
    /// <summary>
    /// Type applied by PostStartInitialization; it is Default unless Deserialize read one or the
    /// serialized _type is Bonus.
    /// </summary>
    private Peg.Type _initialType;

    /// <summary>
    /// Serialize writes these values as a single byte, so reordering or inserting members changes
    /// how saved boards load.
    /// </summary>
    public enum Type
    {
        Default,
        Red,
        Green,
        Purple,
        Bonus,
        Bucket,
    }

    public enum PegGroup
    {
        None, //peg is not in a peg group
        A,    //when exactly 3 groups are used in a board, they should be "A", "B", and "C"
        B,    //when 4+ groups are used in a board, they should be "A", "B", "C", "D", and may include others
        C,    //if multiple pegs over multiple boards are used to spell anything, "A" and "B" should be reserved for that
        D
    }

    //control what states the spawner can be when pachinko master spawns this peg -- and how they are spawned
    public enum AllowedState {
        Allowed, //as part of a peg group, this peg can spawn normally
        Disallowed, //as part of a peg group, peg will not spawn even when its group is selected
        Forced //as part of a peg group, peg will spawn if its group is not selected, but people can still forcefully disable its group with disable minigames marine item
    }

    /// <summary>
    /// The integer value of every armored state indexes the armor sprite ID arrays,
    /// armoredRestitution, armoredRolly and armorExplosionEffectPoolTypes, so each array needs an
    /// entry for every value from Goop (0) to WebbedGoopedFullArmor (10); None is -1 and is only
    /// used as an index behind an IsArmored or not-None check.
    /// </summary>
    public enum ArmorType
    {
        //the rules for which attacks work on which character depends on the relative state.
        //for example, "HalfArmor" will prevent full attacks and horizontal attacks,
        //but not vertical attacks or Chartreuse's goop attack.
        Goop,
        HalfArmor,
        GoopedHalfArmor, //Note, that before Chartreuse's goop attack, OLD, GoopedHalfArmor was called GoopedArmor
        FullArmor,
        GoopedFullArmor,
        Webbed,
        WebbedGoop,
        WebbedHalfArmor,
        WebbedGoopedHalfArmor,
        WebbedFullArmor,
        WebbedGoopedFullArmor,
        None = -1
    }

    public enum BrickStyle
    {
        Normal,
        Gold,
        Silver,
        Stone,
        Wood
    }

    /// <summary>
    /// Picks the indestructible brick sprite in UpdateBrickSprite; Normal falls through to the
    /// plain indestructible sprite.
    /// </summary>
    public BrickStyle brickStyle;

    /// <summary>
    /// Switched on the first time the peg is touched by a ball.
    /// </summary>
    public GameObject activateOnTouch;

    /// <summary>
    /// Keeps this component as the only PegglePhysicsComponent on the object by destroying any
    /// others; DestroyImmediate is used because this also runs in edit mode, where deferred
    /// destruction does not happen.
    /// </summary>
    protected override void Awake()
    {
        PegglePhysicsComponent[] components = GetComponents<PegglePhysicsComponent>();
        if (components.Length > 1) {
            foreach (PegglePhysicsComponent component in components) {
                if (component != this) {
                    DestroyImmediate(component);
                }
            }
        }

        // Sizes the burst-effect pool for the current armor state ahead of time, but only during
        // play and only if the peg is already armored when Awake runs.
        if (Application.isPlaying && IsArmored && armorExplosionEffectPoolTypes != null) {
            int armoredStateInt = (int)_currentArmorState;
            // The enum value of the armor state selects the pool type, and that pool type's
            // integer value selects the pool.
            int poolIndex = (int)armorExplosionEffectPoolTypes[armoredStateInt];
            Managers.objectPoolManager.pools[poolIndex].SetPoolSize(_armorEffectPoolSize);
        }

        base.Awake();
    }

	/// <summary>
	/// Guarded by _started, so extra calls from UpdateType, RebuildIfBrick or Unity itself do
	/// nothing after the first.
	/// </summary>
	public void Start()
    {
        if (_started) {
            return;
        }

        // Whether a BoxCollider exists decides everything brick-related, because isBrick is simply
        // _boxCollider != null.
        _boxCollider  = GetComponent<BoxCollider>();
        SphereCollider sphereCollider   = GetComponent<SphereCollider>();
        _meshFilter   = GetComponent<MeshFilter>();
        _sprite       = GetComponent<tk2dSprite>();
        UpdateBrickSprite();

        if (path) {
            _spline       = path.gameObject.GetComponent<CurvySpline>();
        }
        _animator     = GetComponent<tk2dSpriteAnimator>();
        // When any animation finishes the sprite frame has changed, so a brick's mesh UVs are
        // remapped to the new frame.
        _animator.AnimationCompleted += PegAnimationCompleted;

        if (_boxCollider != null) {
            // Only curved bricks need a generated mesh; the flag lets OnWillRenderObject build it
            // lazily the first time the brick renders.
            if ( (path is PegPathCurve) || (path is PegPathOval) || IsCircularBrick()) {
                _shouldBuildBrick  = true;
            }
        }

        // The Unity colliders are disabled, so collision goes through the PhysWorld shape from
        // CreatePhysicsObject; they only supply the dimensions kept in _size.
        if (_boxCollider) {
            _boxCollider.enabled = false;
            _size.x              = _boxCollider.size.x;
            _size.y              = _boxCollider.size.y;
        }
        else if (sphereCollider) {
            sphereCollider.enabled = false;
            // A sphere gives a square size equal to its diameter, for example radius 0.5 gives 1
            // by 1, and AddPegPhysics later halves it back into the circle radius.
            _size.x                = sphereCollider.radius*2;
            _size.y                = _size.x;
            // Only round pegs take a default rotation, which Update re-applies every frame to any
            // peg without a box collider.
            SetupDefaultRotation();
        }

        PostStartInitialization();
        _started = true;
    }

    /// <summary>
    /// A serialized Bonus type is kept by copying it into _initialType; any other serialized _type
    /// is replaced by _initialType through the type setter, which refreshes the sprite when the
    /// value differs.
    /// </summary>
    private void PostStartInitialization() {
        _lastPosition = _transform.position;
        if (_type == Type.Bonus) {
            _initialType = _type;
        }
        type = _initialType;
        // The starting armor is applied without the burst effect, and because no effect is played
        // the armor-removal timestamp is left alone.
        SetArmored(startArmored ? armorType : ArmorType.None, false);
    }

    private void PegAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) {
        MarkBrickDirty();
    }

    /// <summary>
    /// A brick counts as circular when its path is a circle or when it was stamped, even with no
    /// circle path.
    /// </summary>
    public bool IsCircularBrick() {
        return isBrick && ((path is PegPathCircle) || stampedBrick);
    }

    /// <summary>
    /// Rebuilds the UVs from the saved 0-to-1 copy into a new array, so _originalUVs stays
    /// untouched and the remap can be repeated for each new frame.
    /// </summary>
    private void MarkBrickDirty()
    {
        if (isBrick && _mesh != null)
        {
            _mesh.uv = GenerateUVs(_originalUVs, _sprite, false);
        }
    }

    [EnsurePrefabValue(true)]
    public bool ensureEvenDivisionOfCircle = true;

    [NonSerialized]
    public int gridX = -1;
    [NonSerialized]
    public int gridY = -1;

    public bool IsTouched() {
        return _touched;
    }

    /// <summary>
    /// Takes a pooled explosion, tints it and grows it from zero to the scale at which its sphere
    /// collider's radius equals explosionRadius; for example, a collider radius of 0.5 and an
    /// explosionRadius of 2 give a target scale of 4 on every axis.
    /// </summary>
    public void StartExplosion(float explosionTime, float explosionRadius, Color color) {

        Vector3 newPosition = new Vector3(transform.position.x, transform.position.y, SmallZOffset * -1); //push the bomb closer to screen space so it looks cleaner against pegs

        _blueExplosion = Managers.objectPoolManager.GetObject(
            ObjectPoolManager.PoolType.PegBlueExplosion,
            newPosition,
            Quaternion.identity);

        tk2dSprite blueSprite = _blueExplosion.GetComponent<tk2dSprite>();
        blueSprite.color = color;

        _blueExplosion.transform.localScale = Vector3.one; //these values are based off the collider size of the prefab

        float currRadius = _blueExplosion.GetComponent<SphereCollider>().radius;
        Vector3 targetScale = Vector3.one * (explosionRadius/currRadius);

        _blueExplosion.transform.localScale = Vector3.zero;

        iTween.ScaleTo(_blueExplosion, targetScale, explosionTime);

        ReturnToPoolAfterDelay returnScript = _blueExplosion.GetComponent<ReturnToPoolAfterDelay>();
        // The pool return waits for as long as the scale-up takes, so the explosion disappears
        // when it reaches full size.
        returnScript.delay = explosionTime;
    }
    /// <summary>
    /// Coroutine helper that invokes the action after the delay; it only runs if started through
    /// StartCoroutine.
    /// </summary>
    private static IEnumerator WaitThenDo(float secondsToWait, System.Action action)
    {
        yield return new WaitForSeconds(secondsToWait);
        action();
    }

    /// <summary>
    /// Returns quietly when _transform has not been assigned, so a pulse requested before
    /// initialization is skipped.
    /// </summary>
    private void SpawnAtPeg(ObjectPoolManager.PoolType poolType, bool beingRemoved, float valueToAddToZPosition = -0.1f)
    {
        if (_transform == null)
        {
            return;
        }

        //This function leave the peg fuctional; it just spawns a copy of the peg's game object floating above the peg.
        Vector3 newPosition = _transform.position + Vector3.forward * valueToAddToZPosition;

        GameObject pulse = Managers.objectPoolManager.GetObject(
                poolType,
                newPosition,
                _transform.rotation);

        //if this peg is being removed, we don't want it to follow the peg, so emit the pulse from
        //peg's parent instead of *it*
        if (!beingRemoved && GetComponent<Mover>())
        {
            pulse.transform.parent = transform;
        }
        else
        {
            pulse.transform.parent = transform.parent;
        }
    }

    /// <summary>
    /// Adds a goop layer on top of whatever armor or web is present; states that already carry goop
    /// map to themselves and are left unchanged, and a plain peg (None) becomes Goop, which makes
    /// IsArmored true.
    /// </summary>
    public void GoopPeg()
    {
        ArmorType newState;
        switch (_currentArmorState)
        {
            case ArmorType.Webbed: newState = ArmorType.WebbedGoop; break;
            case ArmorType.WebbedHalfArmor: newState = ArmorType.WebbedGoopedHalfArmor; break;
            case ArmorType.WebbedFullArmor: newState = ArmorType.WebbedGoopedFullArmor; break;
            case ArmorType.FullArmor: newState = ArmorType.GoopedFullArmor; break;
            case ArmorType.HalfArmor: newState = ArmorType.GoopedHalfArmor; break;
            case ArmorType.None: newState = ArmorType.Goop; break;
            default: newState = _currentArmorState; break;
        }

        if (newState != _currentArmorState)
        {
            // No burst effect, so adding goop does not start the post-armor hit window.
            SetArmored(newState, false);
        }
    }

    /// <summary>
    /// Adds a web layer the same way GoopPeg adds goop; for example HalfArmor becomes
    /// WebbedHalfArmor and GoopedFullArmor becomes WebbedGoopedFullArmor.
    /// </summary>
    public void AddWeb(float zOffset)
    {
        ArmorType newState;
        switch (_currentArmorState)
        {
            case ArmorType.Goop: newState = ArmorType.WebbedGoop; break;
            case ArmorType.GoopedHalfArmor: newState = ArmorType.WebbedGoopedHalfArmor; break;
            case ArmorType.GoopedFullArmor: newState = ArmorType.WebbedGoopedFullArmor; break;
            case ArmorType.FullArmor: newState = ArmorType.WebbedFullArmor; break;
            case ArmorType.HalfArmor: newState = ArmorType.WebbedHalfArmor; break;
            case ArmorType.None: newState = ArmorType.Webbed; break;
            default: newState = _currentArmorState; break;
        }

        if (newState != _currentArmorState)
        {
            SetArmored(newState, false);
        }
        //don't reset the web otherwise, so that the animation plays once, not repeatedly

        if (_spiderWeb != null)
            return;
         //when spider hits a peg multiple times, don't cover it up by turning up again

        Vector3 position = _transform.position;
        // zOffset moves the web along z relative to the peg so it can be drawn in front of it.
        position.z += zOffset;
        _spiderWeb = Managers.objectPoolManager.GetObject(
                ObjectPoolManager.PoolType.SpiderWeb,
                position,
                Quaternion.identity);

        Transform spiderTransform = _spiderWeb.transform;
        // The web is parented to the peg so it moves with it; OnCollision returns it to the pool
        // when the next armored hit lands.
        spiderTransform.parent = _transform;
        float punchScale = 1.3f;
        EffectManager.PunchScale(_spiderWeb,  punchScale, 0.2f, 0.2f, iTween.EaseType.linear, iTween.EaseType.linear);
    }

    /// <summary>
    /// Peels one layer per hit: web first, then goop, then full armor to half armor to none; for
    /// example WebbedGoopedFullArmor takes four hits to reach None: GoopedFullArmor, FullArmor,
    /// HalfArmor, then None. Goop alone and Webbed alone go straight to None.
    /// </summary>
    private ArmorType GetNextArmorState()
    {
        switch (_currentArmorState)
        {
            case ArmorType.GoopedFullArmor: return ArmorType.FullArmor;
            case ArmorType.FullArmor: return ArmorType.HalfArmor;
            case ArmorType.HalfArmor: return ArmorType.None;
            case ArmorType.GoopedHalfArmor: return ArmorType.HalfArmor;
            case ArmorType.Goop: return ArmorType.None;

            case ArmorType.Webbed: return ArmorType.None;
            case ArmorType.WebbedGoop: return ArmorType.Goop;
            case ArmorType.WebbedHalfArmor: return ArmorType.HalfArmor;
            case ArmorType.WebbedGoopedHalfArmor: return ArmorType.GoopedHalfArmor;
            case ArmorType.WebbedFullArmor: return ArmorType.FullArmor;
            case ArmorType.WebbedGoopedFullArmor: return ArmorType.GoopedFullArmor;

            default: return ArmorType.None;
        }
    }

    /// <summary>
    /// True only while _wasArmored is set, the colliding ball's last collision was this peg's own
    /// shape and less than WasArmoredDelay has passed since armor was removed; for example, armor
    /// broken at t=10.0 and the same ball touching again at 10.1 gives true, while at 10.3 it gives
    /// false.
    /// </summary>
    private bool IsArmorDelayActiveForThisCollision(PhysShape physShape) {

            if (!_wasArmored) {
                return false;
            }

            //if it was armored previously, we need to check for the delay
            PhysShape lastCollision = null;
            if (physShape != null) {
                // The shape's user data is expected to be the ball's physics component, which is
                // the same link CreatePhysicsObject sets up for pegs.
                PegglePhysicsComponent comp = (PegglePhysicsComponent)physShape.GetUserData();
                Ball ball = comp.GetComponent<Ball>();
                if (ball) {
                    lastCollision = ball.lastCollision;
                }
            }

            //if the peg shape was involved in the last collision, and the peg recently became unarmored, we don't decrease armor yet
            if (lastCollision == _physShape &&
                (Time.time - _armorRemovedTime < WasArmoredDelay)) {
                return true;
            }
            return false;
    }

    public override void OnCollision(PhysShape physShape)
    {
        // Indestructible pegs and pegs with collisions off ignore every hit, so they are never
        // touched or stripped of armor.
        if (isIndestructible || !_collisionsEnabled)
        {
            return;
        }

        if (IsArmored) {

            // A ball still resting against the peg right after a layer broke would otherwise strip
            // another layer within a fraction of a second.
            if (IsArmorDelayActiveForThisCollision(physShape)) {
                return;
            }

            //on the shot that finally takes down the armor, get rid of the web
            if (_spiderWeb != null) {
                Managers.baddieManager.targetPegs.Remove(this);
                Managers.objectPoolManager.PutObject(ObjectPoolManager.PoolType.SpiderWeb, _spiderWeb);
                _spiderWeb = null;
            }

            // playEffect is true here, so SetArmored stamps _armorRemovedTime, plays the burst
            // and, on reaching None, drops the peg from the manager's armored list.
            SetArmored(GetNextArmorState(), true);

            Managers.pegManager.ArmoredPegTouched();
            Managers.soundManager.RespondToArmoredPegHitByBall(this, physShape);

            //on the first shot that breaks armor on a blue peg, we don't mark it as touched
            if (this.type != Peg.Type.Default || !Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BLUE_YOURSELF)) {
                return;
            }
        }

        //on the first shot that breaks armor on non-blue pegs or any shot on blue pegs after that, mark it as touched
        if (_wasArmored && _currentArmorState == ArmorType.None) {
            if (IsArmorDelayActiveForThisCollision(physShape)) {
                Managers.pegManager.ArmoredPegTouched();
                return;
            }
            _wasArmored = false; //only register the delay for the first collision
        }

        // The touch logic runs once per peg until a reset clears _touched, so later hits on a
        // touched peg do nothing here.
        if (!_touched)
        {
            _touched = true;

            // _wasArmored is passed so the sound can tell a peg that just lost its armor from an
            // ordinary hit.
            Managers.soundManager.RespondToPegHitByBall(this, physShape, _wasArmored);

            // Bonus pegs share the blue animation; Bucket has no case and plays nothing.
            switch (_type)
            {
            case Type.Default:
            case Type.Bonus:
                _animator.Play(isBrick ? "brickBlue" : "pegBlue");
                break;
            case Type.Red:
                _animator.Play(isBrick ? "brickRed" : "pegRed");
                break;
            case Type.Green:
                _animator.Play(isBrick ? "brickGreen" : "pegGreen");
                break;
            case Type.Purple:
                _animator.Play(isBrick ? "brickPurple" : "pegPurple");
                break;
            }

            SpawnPulse();

			Managers.pegManager.PegTouched(this, physShape);

            if (crumbleOnTouch)
            {
                // The countdown runs in Update, which removes the peg through the peg manager when
                // it reaches zero.
                _crumbleDelayTimeRemaining = crumbleOnTouchDelay;
            }

            if (activateOnTouch != null)
            {
                activateOnTouch.SetActive(true);
            }

            // Uses the type property, so only a peg whose current type is Bonus requests the
            // minigame.
            if (IsBonusPeg) {
                Managers.minigameManager.SetShouldActivateMinigame(true);
            }
        }
    }

    /// <summary>
    /// Returns a removed peg to an untouched Default state; _type is set directly, bypassing the
    /// setter, so UpdateType is called explicitly to refresh the sprite.
    /// </summary>
    internal void OnPegReAdded()
    {
        _isRemoved = false;
        _touched = false;
        _crumbleDelayTimeRemaining = 0;
        _wasArmored = false;
        _animator.Stop();
        _type = Type.Default;
        // Collisions come back in their default state, which is restored exactly as it was before
        // removal.
        _collisionsEnabled = collideableByDefault;

        MarkDirty();
        UpdateType();
    }

    public void SetCrumbleDelayTimeRemaining(float crumbleDelayTimeRemaining) {
        _crumbleDelayTimeRemaining = crumbleDelayTimeRemaining;
    }

    /// <summary>
    /// Clears the touched look and type without touching armor, removal or collision state.
    /// </summary>
    public void ResetTouchedState() {
        _touched = false;
        _animator.Stop();
        _type = Type.Default;
        UpdateType();
    }

    /// <summary>
    /// Only the flag changes: no animation, pulse or sound is played, and passing false just clears
    /// _touched.
    /// </summary>
    public void ForceTouchedState(bool touched) {
        _touched = touched;

        //force peg touched calls pegmanager's peg touched method, unless already indestructible. need to make sure not to call peg touched multiple times.
        if (touched && !isIndestructible) {
            Managers.pegManager.PegTouched(this, null);
        }
    }

    /// <summary>
    /// The pulse is spawned with beingRemoved set, so it is parented to the peg's parent and stays
    /// where the peg was.
    /// </summary>
    internal void OnPegRemoved()
    {
        _isRemoved = true;
        _collisionsEnabled = false;

        SpawnPulse(true);

        var physicsWorld = Managers.physLibManager.GetWorld();
        // The shape is only dropped when a physics world exists; Toggle later rebuilds a missing
        // shape only for pegs that are not removed.
        if(physicsWorld != null) {
            physicsWorld.RemoveShape(_physShape);
            _physShape = null;
        }
    }

    public void SetVisible(bool isVisible) {
        // Only switches the renderer; physics and collisions are unaffected.
        renderer.enabled = isVisible;
    }

    /// <summary>
    /// Chooses the pulse pool from the current type; Bonus uses the blue pulse, Green has separate
    /// add and remove pulses, and Bucket spawns nothing.
    /// </summary>
    public void SpawnPulse(bool beingRemoved = false)
    {
        switch (_type)
        {
            case Type.Default:
            case Type.Bonus:
                SpawnAtPeg(ObjectPoolManager.PoolType.BluePegPulse, beingRemoved, -0.1f);
                break;
            case Type.Red:
                SpawnAtPeg(ObjectPoolManager.PoolType.RedPegPulse, beingRemoved, -0.1f);
                break;
            case Type.Green:
                if (beingRemoved)
                {
                    SpawnAtPeg(ObjectPoolManager.PoolType.GreenPegPulseRemove, beingRemoved, -0.1f);
                }
                else
                {
                    SpawnAtPeg(ObjectPoolManager.PoolType.GreenPegPulseAdd, beingRemoved, -0.1f);
                }
                break;
            case Type.Purple:
                SpawnAtPeg(ObjectPoolManager.PoolType.PurplePegPulse, beingRemoved, -0.1f);
                break;
        }
    }

    /// <summary>
    /// Start is forced first because the sprite refresh needs the cached components; a peg that
    /// becomes Purple also emits its pulse straight away.
    /// </summary>
    private void UpdateType()
    {
        if (!_started)
        {
            Start();
        }

        UpdateSprite();

        if (_type == Type.Purple)
        {
            SpawnPulse();
        }
    }

    /// <summary>
    /// Each array is indexed by the ArmorType integer of the current armored state, one pair of peg
    /// and brick arrays per color.
    /// </summary>
    public string[] bluePegArmorSpriteIDs;
    public string[] blueBrickArmorSpriteIDs;
    public string[] greenPegArmorSpriteIDs;
    public string[] greenBrickArmorSpriteIDs;
    public string[] orangePegArmorSpriteIDs;
    public string[] orangeBrickArmorSpriteIDs;
    public string[] purplePegArmorSpriteIDs;
    public string[] purpleBrickArmorSpriteIDs;

    private void UpdateSprite()
    {
        // Indestructible bricks keep the style sprite set by UpdateBrickSprite, so color and armor
        // changes do not replace it.
        if (isBrick && isIndestructible)
        {
            return;
        }

        // Hands the work to InvokeWhenConditionIsTrue with IsStarted as the condition, since the
        // helper reads _sprite, which Start assigns.
        this.InvokeWhenConditionIsTrue(UpdateSpriteHelper, IsStarted);
    }

    void UpdateSpriteHelper() {

        // These defaults remain for types without a case, such as Bucket, giving them the plain
        // blue look.
        string brickSpriteID = "brick0";
        string pegSpriteID   = "ballpeg0_l";

        int armoredStateInt = (int)_currentArmorState;

        switch (_type)
        {
            case Type.Default:
            case Type.Bonus:
                brickSpriteID = IsArmored ? blueBrickArmorSpriteIDs[armoredStateInt] : "brick0";
                pegSpriteID   = IsArmored ? bluePegArmorSpriteIDs[armoredStateInt] : "ballpeg0_l";
                break;
            case Type.Red:
                brickSpriteID = IsArmored ? orangeBrickArmorSpriteIDs[armoredStateInt] : "brick1";
                pegSpriteID   = IsArmored ? orangePegArmorSpriteIDs[armoredStateInt] : "ballpeg1_l";
                break;
            case Type.Green:
                brickSpriteID = IsArmored ? greenBrickArmorSpriteIDs[armoredStateInt] : "brick3";
                pegSpriteID   = IsArmored ? greenPegArmorSpriteIDs[armoredStateInt] : "ballpeg3_l";
                break;
            case Type.Purple:
                brickSpriteID = IsArmored ? purpleBrickArmorSpriteIDs[armoredStateInt] : "brick2";
                pegSpriteID   = IsArmored ? purplePegArmorSpriteIDs[armoredStateInt] : "ballpeg2_l";
                break;
        }

        string finalSpriteName = _sprite.CurrentSprite.name;

        //don't update peg sprites if the right state is already showing (for the sake of bricks, we don't want to constantly check the texture for changes)
        if (finalSpriteName == brickSpriteID || finalSpriteName == pegSpriteID) {
            return;
        }

        // After a sprite change, a brick's UVs point at the old atlas region, so they are remapped
        // at once.
        _sprite.SetSprite(isBrick? brickSpriteID : pegSpriteID);
        MarkBrickDirty();

    }

    /// <summary>
    /// Same as reading _started; it exists as a method so it can be passed as the condition
    /// delegate.
    /// </summary>
    bool IsStarted() {
        bool actualValue = true;
        return _started == actualValue;
    }

    /// <summary>
    /// Curve paths take priority, then oval paths, then circular bricks; any other peg builds
    /// nothing but is still marked dirty when markPhysicsDirty is true.
    /// </summary>
    public void BuildBrick(bool markPhysicsDirty = true)
    {
        if (path is PegPathCurve) {
            BuildBrickOnCurve();
        }
        else if (path is PegPathOval) {
            BuildBrickOnOval();
        }
        else if (IsCircularBrick()) {
            BuildBrickOnCircle();
        }

        if (markPhysicsDirty) {
            MarkDirty();
        }
    }

    /// <summary>
    /// Lays a strip of six quads along the spline starting at pathStartDistance and covering the
    /// collider's width; with a collider width of 3 and scale 1, each segment spans 0.5 along the
    /// spline and 1/6 of the texture width.
    /// </summary>
    private void BuildBrickOnCurve() {
        int    segmentCount      = 6;
        // Scale stays 1 in the editor and when Managers is initialized with no board manager;
        // otherwise it is the board's scale.
        float  scale             = !Application.isPlaying || (Managers.InstanceInitialized() && Managers.boardManager == null) ? 1.0f : Managers.boardManager.boardScale;
        float  customYScale      = (path != null) ? path.customBrickYScale : 1.0f;
        float  brickLength       = _boxCollider.size.x * scale;
        float  brickThickness    = _boxCollider.size.y * scale * customYScale;
        float  segmentLength     = brickLength / segmentCount;
        float  halfThickness     = brickThickness / 2.0f;
        float  uvStep            = 1.0f / segmentCount;

        // Two vertices for the starting edge plus two per segment end: 14 vertices and 36 triangle
        // indices for six segments.
        int vertexCount = 2 + (segmentCount * 2);

        Vector3[] verts   = new Vector3[vertexCount];
        Color32[] colors  = new Color32[vertexCount];
        Vector2[] uvs     = new Vector2[vertexCount];
        int[]     tris    = new int[segmentCount * 6];

        int vertIndex = 0;
        int triIndex  = 0;

        for (int segment = 0; segment < segmentCount; segment++) {
            // The start distance is scaled too, so the brick keeps its place along a scaled
            // spline.
            float segmentStart   = pathStartDistance * scale + segment * segmentLength;
            float segmentEnd     = segmentStart + segmentLength;

            Vector3 startPoint   = _spline.InterpolateByDistance(segmentStart);
            Vector3 endPoint     = _spline.InterpolateByDistance(segmentEnd);
            Vector3 startUp      = _spline.GetOrientationUpFast(_spline.DistanceToTF(segmentStart));
            Vector3 endUp        = _spline.GetOrientationUpFast(_spline.DistanceToTF(segmentEnd));

            float u              = segment * uvStep;
            Color color          = _sprite.color;

            // Only the first segment adds its starting edge (top then bottom); later segments
            // reuse the previous segment's end pair.
            if (segment == 0) {
                verts[vertIndex]  = startPoint + startUp * halfThickness;
                colors[vertIndex] = (Color32)color;
                uvs[vertIndex]    = new Vector2(u, 1.0f);
                vertIndex++;

                verts[vertIndex]  = startPoint - startUp * halfThickness;
                colors[vertIndex] = (Color32)color;
                uvs[vertIndex]    = new Vector2(u, 0.0f);
                vertIndex++;
            }

            u += uvStep;

            // Each segment end adds bottom then top, so with the swapped starting pair the vertex
            // order alternates in a way GenerateCollisionVerts relies on.
            verts[vertIndex]  = endPoint - endUp * halfThickness;
            colors[vertIndex] = (Color32)color;
            uvs[vertIndex]    = new Vector2(u, 0.0f);
            vertIndex++;

            verts[vertIndex]  = endPoint + endUp * halfThickness;
            colors[vertIndex] = (Color32)color;
            uvs[vertIndex]    = new Vector2(u, 1.0f);
            vertIndex++;

            if (segment == 0) {
                tris[triIndex++] = 0;
                tris[triIndex++] = 1;
                tris[triIndex++] = 2;
                tris[triIndex++] = 0;
                tris[triIndex++] = 2;
                tris[triIndex++] = 3;
            } else {
                // For segment s, baseIndex is 2s+1, the top of the previous end pair; for s=1 that
                // gives triangles (3,2,4) and (3,4,5), joining pair 2-3 to pair 4-5.
                int baseIndex    = vertIndex - 3;
                tris[triIndex++] = baseIndex;
                tris[triIndex++] = baseIndex - 1;
                tris[triIndex++] = baseIndex + 1;
                tris[triIndex++] = baseIndex;
                tris[triIndex++] = baseIndex + 1;
                tris[triIndex++] = baseIndex + 2;
            }
        }

        FinalizeMesh(verts, colors, uvs, tris);
    }

    /// <summary>
    /// The mesh is created on the first build only, and the 0-to-1 UVs from that first build are
    /// kept as _originalUVs for every later remap in MarkBrickDirty.
    /// </summary>
    private void FinalizeMesh(Vector3[] verts, Color32[] colors, Vector2[] uvs, int[] tris) {
        if (_mesh == null) {
            _mesh = new Mesh();
            _originalUVs = new Vector2[uvs.Length];
            uvs.CopyTo(_originalUVs, 0);
        }

        for (int i = 0; i < verts.Length; i++) {
            // Vertices are built in world space and converted to local space here, which the mesh
            // needs and which AddBrickPhysics assumes when it transforms the collision points back
            // to world space.
            verts[i] = _transform.InverseTransformPoint(verts[i]);
        }

        // Unarmored bricks remap the passed array in place; armored ones get a fresh array, so the
        // passed-in 0-to-1 UVs keep their values.
        Vector2[] spriteUVs = GenerateUVs(uvs, _sprite, !IsArmored);
        // Must run on the local-space vertices; it swaps and restores the first two entries, so
        // the array is unchanged by the time the mesh receives it.
        GenerateCollisionVerts(verts);
        AssignDataToMesh(_mesh, _meshFilter, verts, colors, spriteUVs, tris);
    }

    private void AssignDataToMesh(Mesh mesh, MeshFilter meshFilter, Vector3[] verts, Color32[] colors, Vector2[] uvs, int[] tris) {
        mesh.vertices  = verts;
        mesh.colors32  = colors;
        mesh.uv        = uvs;
        // Normals and tangents are left empty; the strip only carries positions, colors and UVs.
        mesh.normals   = new Vector3[0];
        mesh.tangents  = new Vector4[0];
        mesh.triangles = tris;
        mesh.Optimize();
        meshFilter.mesh = mesh;
    }

    /// <summary>
    /// Maps 0-to-1 strip UVs onto the sprite's rectangle in the atlas: for a sprite spanning min
    /// (0.25, 0.5) to max (0.5, 0.75), the UV (0.5, 1) becomes (0.375, 0.75).
    /// </summary>
    private Vector2[] GenerateUVs(Vector2[] uvs, tk2dSprite sprite, bool modifyInPlace){
        Vector2[] finalUVs = modifyInPlace ? uvs : new Vector2[uvs.Length];

        //uvs are expected to be in a specific range (0 to 1) so remap to the range of the sprite
        var curSpriteDef = sprite.GetCurrentSpriteDef();
        // min starts at one and max at zero, so the loop narrows them to the bounding box of the
        // sprite definition's UVs, which lie inside 0 to 1.
        var min = Vector2.one;
        var max = Vector2.zero;
        foreach (var uv in curSpriteDef.uvs) {
            min.x = System.Math.Min(min.x, uv.x);
            min.y = System.Math.Min(min.y, uv.y);
            max.x = System.Math.Max(max.x, uv.x);
            max.y = System.Math.Max(max.y, uv.y);
        }

        for (int i = 0; i < uvs.Length; i++) {
            float x = uvs[i].x;
            float y = uvs[i].y;
            // Sprites stored rotated in the atlas with the Tk2d flip have their axes swapped, so
            // the strip's x and y are swapped before the remap.
            if (curSpriteDef.flipped == tk2dSpriteDefinition.FlipMode.Tk2d) {
                var tmp = x;
                x = y;
                y = tmp;
            }

            finalUVs[i].x = min.x + (max.x - min.x) * x;
            finalUVs[i].y = min.y + (max.y - min.y) * y;
        }

        return finalUVs;
    }

    /// <summary>
    /// Builds the same six-quad strip as BuildBrickOnCurve, but along an elliptical arc of
    /// radianExtent starting at startRadians, using the ellipse normal to offset the top and bottom
    /// edges by half the brick thickness.
    /// </summary>
    private void SetupCurvedBrickMeshes(float radianExtent, Vector3 ovalCenter, float startRadians, float ovalWidth, float ovalHeight, float rotation = 0.0f) {
        int    meshliciousness   = 6;
        float  scale             = !Application.isPlaying || (Managers.InstanceInitialized() && Managers.boardManager == null) ? 1.0f : Managers.boardManager.boardScale;
        float  customYScale      = (path != null) ? path.customBrickYScale : 1.0f;
        float  yScale            = _boxCollider.size.y * scale * customYScale;
        float  halfYScale        = yScale / 2.0f;
        float uvTIncrement       = 1.0f / meshliciousness;

        int numVerts = 2 + (meshliciousness * 2);

        Vector3[] verts        = new Vector3  [numVerts];
        Color32[] colors       = new Color32[numVerts];
        Vector2[] uvs          = new Vector2   [numVerts];
        int[]  tris            = new int       [meshliciousness * 6];

        int vertexBufferIndex  = 0;
        int trianglesIndex     = 0;

        float   totalAngle       = radianExtent;
        float   circleIncrement  = totalAngle / meshliciousness;
        float   ovalWidthSqr     = ovalWidth*ovalWidth;
        float   ovalHeightSqr    = ovalHeight*ovalHeight;

        for (int i = 0; i < meshliciousness; i++) {
            float firstAngle     = startRadians + circleIncrement * i;
            // Arc points are (cos·width, sin·height) around the origin; they are rotated and moved
            // to ovalCenter further down.
            Vector3 vert1        = new Vector3((float)(Math.Cos(firstAngle) * ovalWidth), (float)(Math.Sin(firstAngle) * ovalHeight));

            float secondAngle    = firstAngle + circleIncrement;
            Vector3 vert2        = new Vector3((float)(Math.Cos(secondAngle) * ovalWidth), (float)(Math.Sin(secondAngle) * ovalHeight));

            // The gradient (x/w², y/h²) points along the ellipse's outward normal; for a circle of
            // size 2, the point (2, 0) gives (0.5, 0), which normalizes to (1, 0), so a thickness
            // of 0.4 places the edges at 1.8 and 2.2.
            Vector3 normal1      = new Vector3(vert1.x/ovalWidthSqr,  vert1.y/ovalHeightSqr,  vert1.z);
            // The normal is normalized before rotation so the brick thickness is the same all the
            // way along the arc.
            Vector3 rotatedNormal1 = PMMathUtils.RotateVector3(Vector3.Normalize(normal1), rotation);

            Vector3 normal2      = new Vector3(vert2.x/ovalWidthSqr,  vert2.y/ovalHeightSqr,  vert2.z);
            Vector3 rotatedNormal2 = PMMathUtils.RotateVector3(Vector3.Normalize(normal2), rotation);

            vert1                = ovalCenter + PMMathUtils.RotateVector3(vert1, rotation);
            vert2                = ovalCenter + PMMathUtils.RotateVector3(vert2, rotation);

            float UVT            = (i * uvTIncrement);
            Color color          = _sprite.color;

            if (i == 0) {
                verts  [vertexBufferIndex]     = vert1 + rotatedNormal1 * halfYScale;
                colors [vertexBufferIndex]     = (Color32)color;
                uvs    [vertexBufferIndex]     = new Vector2(UVT, 1.0f);
                vertexBufferIndex++;

                verts [vertexBufferIndex]      = vert1 - rotatedNormal1 * halfYScale;
                colors [vertexBufferIndex]     = (Color32)color;
                uvs   [vertexBufferIndex]      = new Vector2(UVT, 0.0f);
                vertexBufferIndex++;
            }

            UVT                  += uvTIncrement;

            verts [vertexBufferIndex]        = vert2 - rotatedNormal2 * halfYScale;
            colors [vertexBufferIndex]       = (Color32)color;
            uvs   [vertexBufferIndex]        = new Vector2(UVT, 0.0f);
            vertexBufferIndex++;

            verts [vertexBufferIndex]        = vert2 + rotatedNormal2 * halfYScale;
            colors [vertexBufferIndex]       = (Color32)color;
            uvs   [vertexBufferIndex]        = new Vector2(UVT, 1.0f);
            vertexBufferIndex++;

            if (i == 0) {
                tris[trianglesIndex++] = 0;
                tris[trianglesIndex++] = 1;
                tris[trianglesIndex++] = 2;
                tris[trianglesIndex++] = 0;
                tris[trianglesIndex++] = 2;
                tris[trianglesIndex++] = 3;
            } else {
                // Same indexing as BuildBrickOnCurve: nextI is the top vertex of the previous
                // pair, and the two triangles join it to the pair just added.
                int nextI                 = vertexBufferIndex - 3;
                tris[trianglesIndex++]    = nextI;
                tris[trianglesIndex++]    = nextI - 1;
                tris[trianglesIndex++]    = nextI + 1;
                tris[trianglesIndex++]    = nextI;
                tris[trianglesIndex++]    = nextI + 1;
                tris[trianglesIndex++]    = nextI + 2;
            }
        }

        FinalizeMesh(verts, colors, uvs, tris);
    }

    /// <summary>
    /// Set by BuildBrickOnCircle from the circle path, the default of 1, or overrideCurveRadius.
    /// </summary>
    private float _radius;

    public float radius
    {
        get
        {
            return _radius;
        }
    }

    [HideInInspector]
    public float radians;
    [HideInInspector]
    public float startRadians;

    [HideInInspector]
    public float distToOvalCenter;

    [HideInInspector]
    public Vector3 vectorToCenter;

    /// <summary>
    /// Start runs first so the collider, spline and sprite references exist before the mesh is
    /// built; physics is not marked dirty here.
    /// </summary>
    public void RebuildIfBrick()
    {
        if (isBrick)
        {
            Start();
            BuildBrick(false);
        }
    }

    public void BuildBrickOnCircle() {
        PegPathCircle circlePath = (PegPathCircle)path;
        // A missing circle path gives a radius of 1, and any nonzero overrideCurveRadius replaces
        // it.
        _radius = (circlePath != null) ? circlePath.radius : 1.0f;
        if (overrideCurveRadius != 0.0f) {
            _radius = overrideCurveRadius;
        }

        // The length uses the absolute radius, while the center offset below uses the signed
        // radius, so a negative radius keeps the arc length but puts the center on the other side
        // of the peg.
        float totalPathLen             = Mathf.Abs(_radius) * 2 * Mathf.PI;
        float xScale                   = _boxCollider.size.x;

        if (circlePath != null && circlePath.distanceBetweenPegs <= SmallZOffset) {
            int numSegments            = (int)(totalPathLen / xScale);
            if (ensureEvenDivisionOfCircle) {
                // Pads the brick length so a whole number of bricks fills the circle; with radius
                // 1 and width 1, the circumference is about 6.283, six bricks fit, and the
                // leftover 0.283 is shared out to make each brick about 1.047 wide, which is
                // exactly 60 degrees.
                xScale                += (totalPathLen % xScale) / numSegments; //path is too short, pad xscale to make total length a rounder number
            }
        }

        // The arc angle is the brick's share of a full turn; it names a local that hides the
        // startRadians field and is copied into radians further down.
        float startRadians             = Mathf.PI * 2 * (Mathf.Abs(xScale) / totalPathLen); //the more even the division is, the longer this will be
        float boardScale               = 1;

        if (Managers.InstanceInitialized() && Application.isPlaying) {
            boardScale = Managers.boardManager.boardScale;
        }
        Vector3 center              = _transform.position;
        // The circle center lies one radius along the peg's up axis away from it, scaled by the
        // board scale during play.
        Vector3 ovalRadius          = _transform.up * radius * boardScale;
        // Direction from the circle center to the peg; starting the arc half its extent before it
        // centers the brick on the peg.
        float ovalRadiansFrom0      = (float)Math.Atan2(ovalRadius.y, ovalRadius.x); //this is actually startRadians only when assuming 0 orientation
        float ovalWidth             = ovalRadius.magnitude;
        float ovalHeight            = ovalWidth;
        radians                     = startRadians;

        SetupCurvedBrickMeshes(startRadians, center - ovalRadius, ovalRadiansFrom0 - startRadians / 2, ovalWidth, ovalHeight);
    }

    /// <summary>
    /// Needs a PegPathOval as path; the stored radians, startRadians, distToOvalCenter and
    /// vectorToCenter describe the brick relative to an unrotated oval, so they are rotated by the
    /// path's z rotation here.
    /// </summary>
    public void BuildBrickOnOval() {
        PegPathOval ovalPath  = (PegPathOval)path;
        float boardScale      = 1.0f;

        if (Managers.InstanceInitialized() && Application.isPlaying) {
            boardScale = Managers.boardManager.boardScale;
        }

        Vector3 center           = _transform.position;
        // Converts the path's z rotation from degrees to radians, for example 90 degrees gives
        // about 1.571.
        float pathRadians        = (Mathf.PI * ovalPath.transform.rotation.eulerAngles.z ) / 180.0f;
        Vector3 correctedOvalPos = Vector3.Normalize(PMMathUtils.RotateVector3( vectorToCenter, pathRadians)) * boardScale * distToOvalCenter; //vectorToCenter only applies for orientation 0
        float ovalWidth          = ovalPath.ovalWidth  * boardScale;
        float ovalHeight         = ovalPath.ovalHeight * boardScale;

        SetupCurvedBrickMeshes(radians, center - correctedOvalPos, startRadians, ovalWidth, ovalHeight, pathRadians);
    }
    /// <summary>
    /// Turns the strip into a closed outline: after swapping the first two vertices, the even
    /// indices run along the bottom edge forward and the odd indices run along the top edge
    /// backward, and the first point is repeated at the end; 14 strip vertices give 15 outline
    /// points.
    /// </summary>
    private void GenerateCollisionVerts(Vector3[] verts){
        Vector3 first         = verts[0];
        verts[0]              = verts[1];
        verts[1]              = first;
        int numVerts          = verts.Length;
        int _i                = 0;

        _collisionVerts       = new Vector3[numVerts + 1];
        // The transformed array is allocated at the same size so AddBrickPhysics can fill it
        // without reallocating.
        _collisionVertsTransformed = new Vector3[numVerts + 1];

        for (int i = 0; i < numVerts; i+= 2) {
            _collisionVerts[_i++] = verts[i];
        }

        for (int i = (numVerts - 1); i >= 0; i -= 2) {
            _collisionVerts[_i++] = verts[i];
        }

        _collisionVerts[_i++] = verts[0];
        // Undoes the swap so the caller's vertex order, which the triangles index, is unchanged.
        verts[1]              = verts[0];
        verts[0]              = first;
    }

    protected override void Update()
    {
        base.Update();

        if (_crumbleDelayTimeRemaining > 0)
        {
            // Removal happens once, on the frame the countdown crosses zero; the value then stays
            // at or below zero until it is set again.
            _crumbleDelayTimeRemaining -= Time.deltaTime;
            if (_crumbleDelayTimeRemaining <= 0)
            {
                Managers.pegManager.RemovePeg(this);
            }
        }

        // Ends the post-armor window in real time even if no further collision arrives to clear
        // it.
        if (_wasArmored && Time.time - _armorRemovedTime >= WasArmoredDelay) {
            _wasArmored = false;
        }

        // Armor changes only set a flag, so restitution and rolly are applied here on the next
        // frame.
        if (_shouldSetPhysicsProperties) {
            SetPhysicsProperties();
        }

        //bricks are difficult to line up with centers of rotation, this is a simple fix to keep bricks from rotating
        if (_boxCollider == null) {
            // Pegs without a box collider are forced back to the rotation captured by
            // SetupDefaultRotation every frame.
            _transform.rotation = _defaultRotation;
        }
    }

    private void UpdateBrickSprite()
    {
        if (!isBrick) {
            return;
        }
        // Indestructible bricks take their sprite from brickStyle and also get the
        // collision-dependent alpha; others start from the plain brick sprite.
        if (isIndestructible)
        {
            string spriteName;
            switch(brickStyle)
            {
                case BrickStyle.Gold:
                    spriteName = "indestructiblebrick_gold";
                    break;
                case BrickStyle.Silver:
                    spriteName = "indestructiblebrick_silver";
                    break;
                case BrickStyle.Wood:
                    spriteName = "indestructiblebrick_wood";
                    break;
                case BrickStyle.Stone:
                    spriteName = "indestructiblebrick_stone";
                    break;
                default:
                    spriteName = "indestructible";
                    break;
            }
            _sprite.SetSprite(spriteName);
            UpdateAlpha();
        }
        else
        {
            _sprite.SetSprite("brick0");
        }
    }

    void OnWillRenderObject()
    {
        // The mesh is built only once, on the first render, since _mesh is non-null afterwards;
        // later rebuilds come from BuildBrick through RebuildIfBrick or Toggle.
        if (_shouldBuildBrick && _mesh == null) {
            BuildBrick();
        }
    }

    //-----------------------
    // Peg Physics - mostly put in here to match the behaviors of old pachinko physics
    //-----------------------

    private void SetPhysicsProperties()
    {
        // While armored, restitution and rolly come from the arrays indexed by the armor state's
        // value; otherwise the plain fields apply.
        if (_physShape != null)
        {
            float newRestitution = restitution;
            float newRolly = rolly;
            if (_currentArmorState != ArmorType.None)
            {
                int armoredStateInt = (int)_currentArmorState;
                newRestitution = armoredRestitution[armoredStateInt];
                newRolly = armoredRolly[armoredStateInt];
            }
            _physShape.SetRestitution(newRestitution);
            _physShape.SetRolly(newRolly);
        }
        // The flag is cleared even without a shape; a shape created later gets its properties from
        // CreatePhysicsObject instead.
        _shouldSetPhysicsProperties = false;
    }

    /// <summary>
    /// Bricks get a polygon and pegs a circle; the user data points back to this component so other
    /// code can find the peg from a shape.
    /// </summary>
    protected override void CreatePhysicsObject(PhysWorld world)
    {
        if (_boxCollider)
        {
            AddBrickPhysics(world);
        }
        else
        {
            AddPegPhysics(world);
        }

        _physShape.SetUserData(this);
        SetPhysicsProperties();
    }

    private void AddBrickPhysics(PhysWorld world)
    {
        //With the breaking of the 2 shape types, generation of the poly shape has to be redone when it is re-added
        PhysShapePoly brickPhysShape = (PhysShapePoly)_physShape;
        // A new polygon is created only the first time; afterwards the existing shape is added
        // back to the world and its points are cleared before the outline is added again.
        if (brickPhysShape == null)
        {
            brickPhysShape = world.CreateShape_Poly(false);
            _physShape = brickPhysShape;
        }
        else
        {
            world.AddShape(brickPhysShape);
            brickPhysShape.ClearPoints();
        }

        // Curved bricks use the mesh outline, converted back from local to world space.
        if (_collisionVerts != null)
        {
            int numVerts = _collisionVerts.Length;
            for (int i = 0; i < numVerts; i++)
            {
                _collisionVertsTransformed[i] = _transform.TransformPoint(_collisionVerts[i]);
            }
            brickPhysShape.AddPoints(_collisionVertsTransformed);
        }
        else //Assume it's a box
        {
            // Straight bricks use the collider rectangle, closed by repeating the first corner; a
            // size of 2 by 0.5 gives corners at ±1 and ±0.25 in local space.
            float xDist = _size.x * .5f;
            float yDist = _size.y * .5f;
            Vector3 transformedPoint = _transform.TransformPoint(new Vector3(-xDist, yDist));
            brickPhysShape.AddPoint(transformedPoint.x, transformedPoint.y);

            transformedPoint = _transform.TransformPoint(new Vector3(xDist, yDist));
            brickPhysShape.AddPoint(transformedPoint.x, transformedPoint.y);

            transformedPoint = _transform.TransformPoint(new Vector3(xDist, -yDist));
            brickPhysShape.AddPoint(transformedPoint.x, transformedPoint.y);

            transformedPoint = _transform.TransformPoint(new Vector3(-xDist, -yDist));
            brickPhysShape.AddPoint(transformedPoint.x, transformedPoint.y);

            transformedPoint = _transform.TransformPoint(new Vector3(-xDist, yDist));
            brickPhysShape.AddPoint(transformedPoint.x, transformedPoint.y);
        }

            // If EnsureOutward returns false, the shape is initialized from its points with
            // InitFromPoints.
            if (! brickPhysShape.EnsureOutward(true))
            {
                brickPhysShape.InitFromPoints(false);
            }
    }

    private void AddPegPhysics(PhysWorld world)
    {
        // The circle radius is half the stored size, for example a diameter of 1 gives 0.5; the
        // position is re-read from the transform each time the shape is added.
        if (_physShape == null) {
            var pegPhysShape = world.CreateShape_Circle(false);
            pegPhysShape.SetRadius(_size.x * 0.5f);
            _physShape = pegPhysShape;
        }
        else
        {
            world.AddShape(_physShape);
        }
        Vector3 pos = _transform.position;
        _physShape.SetPos(pos.x, pos.y);
    }

    public void OnDrawGizmos()
    {
    }

    //----------------------------------------------
    // Armored pegs
    //----------------------------------------------

    public float[] armorExplosionTime;

    [EnsurePrefabValue(0)]
    public float overrideCurveRadius;

    [EnsurePrefabValue(-1)]
    public float pathStartDistance;

    [HideInInspector]
    public bool stampedBrick;

    /// <summary>
    /// startArmored and armorType decide the armor state set in PostStartInitialization; only
    /// startArmored is saved, so armorType supplies the state when a board loads.
    /// </summary>
    public bool startArmored;
    public ArmorType armorType;
    public ObjectPoolManager.PoolType[] armorExplosionEffectPoolTypes;
    public float[] armoredRestitution;
    public float[] armoredRolly;

    /// <summary>
    /// Indestructible pegs ignore collisions, keep a style sprite when they are bricks, and fade to
    /// 0.2 alpha while collisions are off.
    /// </summary>
    public bool isIndestructible;

    public GameObject normalPulsePrefab;
    public GameObject goalPulsePrefab;
    public GameObject scorePulsePrefab;
    public GameObject powerupPulsePrefab;
    public GameObject powerupPulse2Prefab;
    public GameObject xMarkPrefab;
    public PegGroup pegGroup;

    public AllowedState orangeStatus;
    public AllowedState greenStatus;
    public AllowedState purpleStatus;

    public bool canRefill;

    /// <summary>
    /// Set by OnPegRemoved and cleared by OnPegReAdded; while set, Toggle does not create a physics
    /// shape.
    /// </summary>
    private bool _isRemoved;

    private ArmorType _currentArmorState = ArmorType.None;

    private bool _touched;

    private Mesh       _mesh;
    private MeshFilter _meshFilter;
    private Vector3[]  _collisionVerts;
    private Vector3[]  _collisionVertsTransformed;
    private tk2dSpriteAnimator   _animator;
    /// <summary>
    /// A positive value counts down in Update and removes the peg when it reaches zero.
    /// </summary>
    private float      _crumbleDelayTimeRemaining;
    private bool       _shouldBuildBrick;
    private CurvySpline _spline;

    public float restitution;
    public float rolly;
    public PegPath path;

    private BoxCollider _boxCollider;

    private Vector2 _size = Vector2.zero;

    [EnsurePrefabValue(false)]
    public bool crumbleOnTouch;
    public float crumbleOnTouchDelay;

    private tk2dSprite _sprite;

    /// <summary>
    /// _wasArmored holds whether the state before the last SetArmored was armored, and
    /// _armorRemovedTime is when a layer last broke with the effect played; together they drive the
    /// hit window.
    /// </summary>
    private bool _wasArmored;
    private float _armorRemovedTime;

    private bool _shouldSetPhysicsProperties;
    private bool _started;

    private GameObject _blueExplosion;

    private GameObject _xMark;

    private Vector2[] _originalUVs;

    private GameObject _spiderWeb;

    public ArmorType GetArmorType() {
        return _currentArmorState;
    }

    /// <summary>
    /// The timestamp, burst and list removal only happen when playEffect is set and the state
    /// actually changes away from an armored one; goop, web and load-time changes pass false and
    /// skip all three.
    /// </summary>
    public void SetArmored(ArmorType armoredState, bool playEffect = true)
    {
        bool oldWasArmored = _currentArmorState != ArmorType.None;
        if (oldWasArmored && armoredState != _currentArmorState && playEffect) {
            _armorRemovedTime = Time.time;
            // Runs before _currentArmorState is overwritten, so the burst uses the pool for the
            // layer that broke.
            EmitArmorBurstEffect();
            if (armoredState == ArmorType.None) {
                Managers.pegManager.armoredPegsAndBricks.Remove(this);
            }
        }
        // Set from the old state every time, including calls without the effect, so CanBeTouched
        // is false right after any change away from armor.
        _wasArmored = oldWasArmored;
        _currentArmorState = armoredState;
        UpdateSprite();
        _shouldSetPhysicsProperties = true;
    }

    private void EmitArmorBurstEffect() {
        //Emit an effect from the broken armor
        if (armorExplosionEffectPoolTypes != null)
        {
            int armoredStateInt = (int)_currentArmorState;
            // Indexed by the still-current state, which SetArmored guarantees is armored whenever
            // this is called.
            Managers.effectManager.PlayPooledParticleEffect(armorExplosionEffectPoolTypes[armoredStateInt], _transform.position, null, this.transform);
        }
    }

    public bool CanBeTouched() {
        // False while any armor layer is present and during the post-armor window.
        return _currentArmorState == ArmorType.None && !_wasArmored;
    }

    public override void Serialize(BinaryWriter writer) {
        base.Serialize(writer);
        // The field order here must match Deserialize exactly; the brick block is written only
        // when the peg has a box collider.
        writer.Write((byte)_type);
        writer.Write(path != null); //HACK to lazily prevent peg from setting path after initial InitProject and overwriting good defaults
        writer.Write(crumbleOnTouch);
        // Only whether the peg is armored is written, and it is read back into startArmored.
        writer.Write(IsArmored);
        writer.Write(isIndestructible);
        writer.Write(collideableByDefault);
        bool brick = isBrick;
        writer.Write(brick); //write whether it's a brick so when loaded we can reassign the settings
        if (brick) {
            writer.Write(stampedBrick);
            writer.Write(pathStartDistance);
            writer.Write(radians);
            writer.Write(startRadians);
            writer.Write(distToOvalCenter);
            writer.Write(vectorToCenter.x);
            writer.Write(vectorToCenter.y);
            writer.Write(overrideCurveRadius);
            writer.Write(ensureEvenDivisionOfCircle);
            // The brick size comes from _size, which Start copied from the collider.
            writer.Write(_size.x);
            writer.Write(_size.y);
        }
    }

    protected override void Deserialize(BinaryReader reader) {
        base.Deserialize(reader);
        // The saved type goes into _initialType, which PostStartInitialization applies either
        // immediately below or later in Start.
        _initialType = (Peg.Type)reader.ReadByte();
        bool hasPath = reader.ReadBoolean();
        if (hasPath) {
            // A saved path is looked up on the peg's parent rather than stored.
            path = _transform.parent.GetComponent<PegPath>();
        }
        crumbleOnTouch = reader.ReadBoolean();
        startArmored = reader.ReadBoolean();
        isIndestructible = reader.ReadBoolean();
        collideableByDefault = reader.ReadBoolean();
        bool brick = reader.ReadBoolean();
        if (brick) {
            stampedBrick = reader.ReadBoolean();
            pathStartDistance = reader.ReadSingle();
            radians = reader.ReadSingle();
            startRadians = reader.ReadSingle();
            distToOvalCenter = reader.ReadSingle();
            vectorToCenter.x = reader.ReadSingle();
            vectorToCenter.y = reader.ReadSingle();
            overrideCurveRadius = reader.ReadSingle();
            ensureEvenDivisionOfCircle = reader.ReadBoolean();
            // The loaded size is written into the box collider so Start, which copies the collider
            // size into _size, sees the loaded dimensions.
            _boxCollider = GetComponent<BoxCollider>();
            Vector3 size = _boxCollider.size;
            size.x = reader.ReadSingle();
            size.y = reader.ReadSingle();
            _boxCollider.size = size;
        }

        _touched = false;
        if (_animator != null) {
            // Clears any touched animation so a reloaded peg shows its untouched frame.
            _animator.StopAndResetFrame();
        }

        if (_started) {
            // A peg that already started will not run Start again, so type, armor, alpha and brick
            // UVs are reapplied here.
            PostStartInitialization();
            UpdateAlpha();
            MarkBrickDirty();

            //the physics object is probably disabled here, so unmatching Rigidbodies cause errors. We will null it so a new one cannot be added
            _physShape = null;
        }
    }

    private void UpdateAlpha() {
        // Only the alpha changes: 1 while collisions are on and 0.2 while they are off, with the
        // color channels kept.
        if (isIndestructible) {
            //Hacky, we kinda don't want to lose the saved color that was in the .json ever, we should probably store that as a hue or something so we could get away with not using alpha to reveal something
            Color color = _sprite.color;
            if (_collisionsEnabled) {
                color.a = 1.0f;
            } else {
                color.a = 0.2f;
            }
            _sprite.color = color;
        }
    }

    public override void Toggle(PhysWorld world) {
        // After the base toggle, the alpha and the brick mesh are refreshed, and a shape that was
        // dropped, for example by Deserialize, is rebuilt unless the peg is removed.
        base.Toggle(world);
        UpdateAlpha();
        BuildBrick(false);

        if (_physShape == null && !_isRemoved)
        {
            CreatePhysicsObject(world);
        }
    }

    public Peg.Type type {
        get {
            return _type;
        }
        set {
            // Setting the same type is a no-op, so no sprite refresh or purple pulse happens.
            if (value != _type) {
                _type = value;
                UpdateType();
            }
        }
    }

    public bool isBrick {
        get {
            // _boxCollider is only cached in Start or Deserialize, so this reads false before
            // either has run.
            return _boxCollider != null;
        }
    }

    public Vector2 size {
        get {
            return _size;
        }
    }

    public bool IsRemoved {
        get {
            return _isRemoved;
        }
    }

    public bool IsArmored {
        get {
            return _currentArmorState != ArmorType.None;
        }
    }

    public bool IsBonusPeg {
        get {
            return type == Type.Bonus;
        }
    }

    public override PeggleSerializable.SerializableType serializableType {
        get {
            // Bricks and pegs are saved under different serializable types, which matches the
            // brick-only block in Serialize.
            return isBrick ? PeggleSerializable.SerializableType.Brick : PeggleSerializable.SerializableType.Peg;
        }
    }
}
