/*
 * Board obstacle that shoots webs at pegs. On each ReadyToShoot it picks a touchable peg that no
 * baddie has targeted yet and records it in baddieManager.targetPegs. A reused web projectile then
 * tweens to that peg, which gets a web when the projectile arrives. A ball hit makes the spider
 * dizzy and adds one star, up to maxDizzyTurns. Each ShotInProgress removes one star, and at zero
 * the spider is ready again. The physics circle is built once and re-added on later calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Spider : PegglePhysicsComponent
{
    enum SpiderState
    {
        SPIDER_READY,
        SPIDER_DIZZY,
    };

    public float projectileFlightTime = 1.0f;
    public float resitution;
    public float rolly;
    public float webZOffset = -0.1f;
    public bool shootWebBeforeFirstShot;
    /// <summary>
    /// Also the number of star sprites in use, so starSprites needs at least this many entries;
    /// Start and the collision code index into it.
    /// </summary>
    public int maxDizzyTurns;

	/// <summary>
	/// These weights apply only when useWeights is set, and they are relative. Peg types other than
	/// the four listed use the blue weight.
	/// </summary>
	public float bluePegWeight = 1.0f;
	public float orangePegWeight = 1.0f;
	public float greenPegWeight = 1.0f;
	public float purplePegWeight = 1.0f;

    public GameObject readySprite;
    public GameObject dizzySprite;
    public GameObject webProjectilePrefab;
    public List<GameObject> starSprites;

    public bool useWeights = false;

    /// <summary>
    /// Number of stars showing, from 0 to maxDizzyTurns.
    /// </summary>
    int _currentDizzyTurns;
    Peg _targetPeg;
    GameObject _webProjectile;
    TweenHelper _tween;
    /// <summary>
    /// Set after CanShoot on ReadyToShoot, so the first ReadyToShoot fires a web only when
    /// shootWebBeforeFirstShot is set.
    /// </summary>
    bool _afterFirstShot;
    SpiderState _state;
    /// <summary>
    /// -1 means the radius hasn't been computed yet; GetRadius fills it in once.
    /// </summary>
    float _radius = -1;

    public override PeggleSerializable.SerializableType serializableType
    {
        get { return PeggleSerializable.SerializableType.NotSerializable; }
    }

    public override bool hasDependencies
    {
        get { return true; }
    }

    // Use this for initialization
    void Start()
    {
        SetState(SpiderState.SPIDER_READY);

        // One projectile is reused for every web and stays hidden between shots.
        _webProjectile = (GameObject)GameObject.Instantiate(webProjectilePrefab);
        _webProjectile.SetActive(false);

        Managers.boardManager.OnStateChanged += OnBoardStateChanged;

        for (int i = 0; i < maxDizzyTurns; ++i)
        {
            starSprites[i].SetActive(false);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
    }

    void OnBoardStateChanged(BoardManager.State currentState)
    {
        switch(currentState)
        {
          case BoardManager.State.ReadyToShoot:
            if (CanShoot())
            {
                SelectPegToArmor();
            }

            _afterFirstShot = true;
            break;

          case BoardManager.State.ShotInProgress:
            // Example: one hit during a shot makes the count 1. The next ReadyToShoot skips the
            // web because the spider is dizzy. The next ShotInProgress drops the count to 0 and
            // restores ready, so the following ReadyToShoot fires. Each hit costs one turn.
            if (_state == SpiderState.SPIDER_DIZZY)
            {
                starSprites[_currentDizzyTurns-1].SetActive(false);
                _currentDizzyTurns--;
                if (_currentDizzyTurns == 0)
                {
                    SetState(SpiderState.SPIDER_READY);
                }
            }
            break;
        }        
    }

    bool CanShoot()
    {
        if (_state == SpiderState.SPIDER_DIZZY ||
            (!_afterFirstShot && !shootWebBeforeFirstShot))
        {
            return false;
        }
        return true;
    }

    void SetState(SpiderState newState)
    {
        _state = newState;

        readySprite.SetActive(_state == SpiderState.SPIDER_READY);
        dizzySprite.SetActive(_state == SpiderState.SPIDER_DIZZY);
    }

    void SelectPegToArmor()
    {
        //select a target peg randomly from the peg manager
        var sourcePegs = Managers.pegManager.allPegsAndBricks;
        var allSelectable = FilterSelectablePegs(sourcePegs);
        if (allSelectable.Count > 0)
        {
            if (useWeights)
            {
                var targetPeg = PMMathUtils.WeightedSelect(allSelectable, weightFunction);
                SetTargetPeg(targetPeg);
            }
            else
            {
                // The integer overload excludes the upper bound, so the index is always valid.
                int index = UnityEngine.Random.Range(0, allSelectable.Count);
                SetTargetPeg(allSelectable[index]);
            }
        }
    }

	float weightFunction(Peg peg)
	{
		switch(peg.type)
		{
		case Peg.Type.Default:
			return bluePegWeight;
		case Peg.Type.Green:
			return greenPegWeight;
		case Peg.Type.Red:
			return orangePegWeight;
		case Peg.Type.Purple:
			return purplePegWeight;
		}

		return bluePegWeight;
	}
    void SetTargetPeg(Peg targetPeg)
    {
        _targetPeg = targetPeg;
        // Adding the peg to the shared list keeps FilterSelectablePegs, for this and other
        // baddies, from picking it again.
        Managers.baddieManager.targetPegs.Add(_targetPeg);

        var tweenMag = 1.3f;
        // Kept so OnCollision can cancel this punch.
        _tween = EffectManager.PunchScale(gameObject, tweenMag, 0.2f, 0.2f);

        _webProjectile.transform.position = transform.position;
        _webProjectile.SetActive(true);

        Hashtable tweenParams = new Hashtable();
        tweenParams["position"] = _targetPeg.transform.position;
        tweenParams["time"]= projectileFlightTime;
        // iTween calls OnWebProjectileComplete by name on this object, so renaming that method
        // stops webs from being applied without any compile error.
        tweenParams["oncomplete"] = "OnWebProjectileComplete";
        tweenParams["oncompletetarget"] = this.gameObject;
        
        iTween.MoveTo(_webProjectile, tweenParams);
    }

    void OnWebProjectileComplete()
    {
        // The web goes on the peg captured when the projectile was fired, only once it arrives.
        _targetPeg.AddWeb(webZOffset);
        _webProjectile.SetActive(false);
    }

    List<Peg> FilterSelectablePegs(List<Peg> sourcePegs)
    {
        //create copy of a list with all boardPegsAndBricks
        List<Peg> allSelectable = new List<Peg>(sourcePegs);

        //filter on pegs that have tripped a shot, are already handled by the spider, are dead or dying
        allSelectable.RemoveAll(peg => !peg.CanBeTouched());

        //filter on already selected targets
        var targetPegs = Managers.baddieManager.targetPegs;
        int targetCount = targetPegs.Count;
        for (int i = 0; i < targetCount; i++)
        {
            // Remove takes out the first match only and ignores pegs that aren't present.
            allSelectable.Remove(targetPegs[i]);
        }

        return allSelectable;
    }

    protected override void CreatePhysicsObject(PhysWorld world)
    {
        // Later calls re-add the existing shape with its settings intact; the position is reset on
        // every call.
        if (_physShape == null)
        {
            var circle = world.CreateShape_Circle(false);
            circle.SetUserData(this);
            circle.SetRadius(GetRadius());
            circle.SetRestitution(resitution);
            circle.SetRolly(rolly);
            _physShape = circle;
        }
        else
        {
            world.AddShape(_physShape);
        }

        Vector3 pos = _transform.position;
        _physShape.SetPos(pos.x, pos.y);
    }

    public override void OnCollision(PhysShape shape)
    {
        SetState(SpiderState.SPIDER_DIZZY);
        // The count is capped: with maxDizzyTurns 3, a fourth hit keeps it at 3 and just
        // reactivates the last star.
        _currentDizzyTurns = Mathf.Min(_currentDizzyTurns + 1, maxDizzyTurns);
        starSprites[_currentDizzyTurns-1].SetActive(true);

        //force spider to sit back on its circle radius
        if (_tween != null)
        {
            // Cancelling the running punch first keeps two scale tweens from overlapping.
            _tween.Cancel(true);
        }

        var tweenMag = 1.3f;
        _tween = EffectManager.PunchScale(gameObject, tweenMag, 0.1f, 0.1f);
    }

    float GetRadius()
    {
        if (_radius < 0)
        {
            // Scaled by the board scale at the first call; later scale changes aren't picked up.
            _radius = GetComponent<SphereCollider>().radius * Managers.boardManager.boardScale;
        }
        return _radius;
    }
}
