/*
 * A board piece that counts down finished shots and ends the level as a loss when it explodes,
 * unless a ball hits it first. Start registers it with the time bomb manager and subscribes to
 * shot-finished events. After each shot, once the board's shot-complete lock is released, the
 * counter drops by one unless the shot was a coin flip, and at zero or below the board is told the
 * bomb will explode. A hit shrinks the bomb, removes its circle from the physics world and
 * destroys it a second later. The remaining turn count is saved and restored along with the base
 * serialized state.
 */
using UnityEngine;
using System.IO;

public class TimeBomb : PegglePhysicsComponent
{
    public SphereCollider hitArea;
    public int turnsUntilExplosion;
    public GameObject explosionEffect;
    public tk2dTextMesh timerText;
    public Vector3 timerTextScalePunchAmount;
    public float timerTextScalePunchTime;
    public float explodedScale;
    public GameObject sparkEffect;
    public GameObject sparkLocator;

    /// <summary>
    /// -1 means no count has been set yet, so Start copies turnsUntilExplosion only when
    /// Deserialize has not already restored a value.
    /// </summary>
    private int _currentTurnsRemaining = -1;
    private bool _wasHit = false;
    private bool _coinFlipShot = false;
    /// <summary>
    /// -1 means the radius has not been measured yet; CreatePhysicsObject fills it from the hit
    /// area bounds, so radius returns -1 until the first physics creation.
    /// </summary>
    private float _hitAreaRadius = -1;

    public float radius { get { return _hitAreaRadius; } }

    public override PeggleSerializable.SerializableType serializableType { get { return PeggleSerializable.SerializableType.TimeBomb; } }

    private void Start()
    {
        if (_currentTurnsRemaining == -1)
        {
            _currentTurnsRemaining = turnsUntilExplosion;
        }

        Managers.timeBombManager.RegisterTimeBomb(this);
        Managers.boardManager.OnShotFinished += HandleOnShotFinished;
        UpdateTimerText();

        SetupDefaultRotation();
        SetupSparkEffect();
    }

    private void SetupSparkEffect()
    {
        GameObject spark = (GameObject) Instantiate(sparkEffect);
        Transform sparkTransform = spark.transform;
        Vector3 originalPos = sparkTransform.localPosition;
        Vector3 originalScale = sparkTransform.localScale;

        sparkTransform.parent = sparkLocator.transform;

        sparkTransform.localPosition = new Vector3(0, 0, originalPos.z);
        sparkTransform.localScale = originalScale;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Managers.timeBombManager.UnregisterTimeBomb(this);
        Managers.boardManager.OnShotFinished -= HandleOnShotFinished;
    }

    // Creates and adds a circle shape to the given physWorld
    protected override void CreatePhysicsObject(PhysWorld world)
    {
        // A bomb that has been hit is never put back into a physics world.
        if (_wasHit)
        {
            return;
        }

        if (_hitAreaRadius < 0)
        {
            _hitAreaRadius = hitArea.bounds.extents.x;
        }

        // The circle is created only once; later calls add the same shape to the world again.
        if (_physShape == null)
        {
            PhysShapeCircle circle = world.CreateShape_Circle(false);
            circle.SetUserData(this);
            circle.SetRadius(_hitAreaRadius);
            _physShape = circle;
        }
        else
        {
            world.AddShape(_physShape);
        }

        _physShape.SetPos(PegglePhysicsComponent.UnityToSexyVec(hitArea.transform.position));
    }

    protected override void Update()
    {
        base.Update();
        // Puts the rotation back to the default after every base update, so the bomb never visibly
        // turns.
        _transform.rotation = _defaultRotation;
    }

    private void HandleOnShotFinished(Ball ball, bool ballInBucket, bool coinFlipShot)
    {
        _coinFlipShot = coinFlipShot;

        // While the lock is held, processing waits until the lock is released. ProcessShotComplete
        // unsubscribes itself first, so it runs once per release.
        if (Managers.boardManager.shotCompleteLock.IsLocked())
        {
            Managers.boardManager.shotCompleteLock.OnLockReleased += ProcessShotComplete;
        }
        else
        {
            ProcessShotComplete();
        }
    }

    private void ProcessShotComplete()
    {
        Managers.boardManager.shotCompleteLock.OnLockReleased -= ProcessShotComplete;

        // A bomb that was hit, or a board whose objectives are all met, stops counting. For
        // example, with turnsUntilExplosion 3, two normal shots and one coin-flip shot leave 1.
        if (_wasHit || Managers.objectivesManager.AreAllObjectivesSatisfied())
            return;

        if (!_coinFlipShot)
        {
            _currentTurnsRemaining--;
            UpdateTimerText();
        }

        // Only signals the board here; the explosion sequence runs in Explode, which checks the
        // same condition.
        if (_currentTurnsRemaining <= 0)
        {
            Managers.boardManager.TimeBombWillExplode();
        }

        Managers.soundManager.TimeBombCountDown(_currentTurnsRemaining);
    }

    /// <summary>
    /// Area effects count as a hit, the same as a collision.
    /// </summary>
    public override void OnAreaEffect()
    {
        OnCollision(null);
    }

    public override void OnCollision(PhysShape shape)
    {
        Disappear();
    }

    public void Explode()
    {
        // Bombs that still have turns left ignore the call. Otherwise the bomb grows for 0.5 s,
        // then the board enters AboutToLose, the bomb shrinks and is moved away, and the level
        // finishes as a loss once the explosion particles have played for their duration plus
        // start delay.
        if (_currentTurnsRemaining <= 0)
        {
            iTween.ScaleTo(gameObject, new Vector3(explodedScale, explodedScale, 1), 0.5f);
            this.InvokeAsync(0.5f, () =>
            {
                Managers.boardManager.SetState(BoardManager.State.AboutToLose);
                iTween.ScaleTo(gameObject, new Vector3(0.1f, 0.1f, 1), 0.2f);
                this.InvokeAsync(0.2f, () =>
                {
                    gameObject.transform.position = new Vector3(-100, 0, 0);
                });

                GameObject explosion = Managers.effectManager.PlayParticleEffect(explosionEffect, _transform.position);
                Managers.soundManager.TimeBombExplode(gameObject);

                float explosionTime = explosion.particleSystem.duration + explosion.particleSystem.startDelay;
                this.InvokeAsync(explosionTime, () =>
                {
                    Managers.boardManager.FinishLevel(false, "time_bomb_exploded");
                });
            });
        }
    }

    private void Disappear()
    {
        // Set first so that later shot processing and physics re-creation skip this bomb.
        _wasHit = true;
        iTween.ScaleTo(gameObject, new Vector3(0.01f, 0.01f, 1), 1);
        RemoveBombFromPhysicsWorld();
        // The one-second delay matches the length of the shrink tween before the object is
        // destroyed.
        Invoke("RemoveBomb", 1);
        Managers.boardManager.PreventCoinFlip();
    }

    private void RemoveBombFromPhysicsWorld()
    {
        PhysWorld world = Managers.physLibManager.GetWorld();
        // The shape is cleared only when a world exists; otherwise _physShape is kept.
        if (world != null)
        {
            world.RemoveShape(_physShape);
            _physShape = null;
        }
    }

    private void RemoveBomb()
    {
        Destroy(gameObject);
    }

    private void UpdateTimerText()
    {
        timerText.text = _currentTurnsRemaining.ToString();
        timerText.Commit();

        iTween.PunchScale(timerText.gameObject, timerTextScalePunchAmount, timerTextScalePunchTime);
        // Also punches the whole bomb slightly inward, over the same time as the text.
        iTween.PunchScale(gameObject, -0.05f * Vector3.one, timerTextScalePunchTime);
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write(_currentTurnsRemaining);
    }

    protected override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        _currentTurnsRemaining = reader.ReadInt32();
        UpdateTimerText();
    }

    public void AddTurns(int delta)
    {
        // The total is capped at turnsUntilExplosion: with a cap of 5, a count of 4 and a delta of
        // 3, the result is 5. A negative delta has no lower bound.
        _currentTurnsRemaining = System.Math.Min(turnsUntilExplosion, _currentTurnsRemaining + delta);
        UpdateTimerText();
    }
}
