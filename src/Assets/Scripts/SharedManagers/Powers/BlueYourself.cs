/*
 * Power that swaps the next ball's sprite and, when a blue peg is hit, blasts everything within a
 * radius around it. Physics objects and pegs are exploded after activationDelay, unhatched eggs
 * hatch and barrels explode. A scaled explosion animation and a delayed effect are spawned and
 * later destroyed. ActivationSetup must run before OnBluePegHit, since it picks the normal or
 * super radius that the hit uses. The explodingNearbyPegs flag is raised and lowered by the effect
 * manager's begin and end callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlueYourself : MasterPower {
    public GameObject explosionPrefab;
    public GameObject effectPrefab;

    public float blastRadius = 1.75f;
    public float superBlastRadius = 2.0f;
    public float activationDelay = 0.1f;

    public float effectDelay;
    public float effectLength;

    private const float explosionScaleFactor = 5.5f;

    public string animationClipName = "explosion";
    public string customBallSpriteName = "ball_kablooey";

    private bool _explodingNearbyPegs = false;
    /// <summary>
    /// Stays 0 until ActivationSetup runs; a hit before then would search a zero radius.
    /// </summary>
    private float _actualBlastRadius = 0.0f;

    /// <summary>
    /// True between the effect manager's begin and end callbacks for the peg explosion started in
    /// OnBluePegHit.
    /// </summary>
    public bool explodingNearbyPegs {
        get { return _explodingNearbyPegs; }
    }

    public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider) {
        _actualBlastRadius = _isSuperPower ? superBlastRadius : blastRadius;
    }

    public override void OnShotSetup() {
        base.OnShotSetup();
        if (_activeDuringThisShot) {
            Ball ball = Managers.objectRegistry.primaryShooter.nextBall.GetComponent<Ball>();
            ball.SetBallSprite(customBallSpriteName);
        }
    }

    public void OnBluePegHit(Peg peg) {
        // Physics component get + explode
        List<PegglePhysicsComponent> nearbyComponents = Managers.physLibManager.GetPhysicsComponentsInRadius(_actualBlastRadius, PegglePhysicsComponent.UnityToSexyVec(peg.transform.position), null);
        Managers.effectManager.ExplodePhysicsObjects(nearbyComponents, activationDelay);

        // Explode the pegs.
        List<Peg> nearbyPegs = Managers.pegManager.FindPegsInRadius(peg.transform.position, _actualBlastRadius);
        Managers.effectManager.ExplodePegs(nearbyPegs, activationDelay, OnExplodePegsBegin, OnExplodePegsEnd, 2);

        int numComponents = nearbyComponents.Count;
        for (int i = 0; i < numComponents; i++) {
            PegglePhysicsComponent component = nearbyComponents[i];
            // The same component list drives the type-specific reactions; eggs already hatched are
            // left alone.
            if (component is EggHatcher) {
                EggHatcher egg = (EggHatcher)component;
                if (!egg.Hatched) {
                    egg.Hatch();
                }

            }
            else if (component is ExplodingBarrel) {
                ExplodingBarrel barrel = (ExplodingBarrel)component;
                barrel.Explode();
            }
        }

        // Create the explosion bam animation thing
        GameObject explosion = (GameObject)Instantiate(explosionPrefab);
        Transform effectTransform = explosion.transform;
        Vector3 effectScale = effectTransform.localScale;
        // The prefab's x/y scale is treated as matching a radius of 5.5, so 1.75 gives about 0.318
        // of it and the super 2.0 about 0.364; z is left unchanged.
        float normalizedRadius = _actualBlastRadius/explosionScaleFactor;
        effectScale.x *= normalizedRadius;
        effectScale.y *= normalizedRadius;
        effectTransform.localScale = effectScale;

        // Only x and y come from the peg; z keeps the prefab's depth.
        Vector3 position = effectTransform.position;
        position.x = peg.transform.position.x;
        position.y = peg.transform.position.y;
        effectTransform.position = position;
        effectTransform.parent = Managers.objectRegistry.levelObjects.transform;

        Animation kabooAnimation = explosion.GetComponent<Animation>();
        AnimationState clip = kabooAnimation[animationClipName];
        // Real playing time of the clip: a 1 s clip at speed 2 lasts 0.5 s, after which the
        // explosion object is destroyed.
        float clipLengthInSeconds = clip.length / clip.speed;

        StartCoroutine(PlayEffectCoroutine(effectDelay, explosion.transform.position));
        StartCoroutine(ClearAnimationCoroutine(clipLengthInSeconds, explosion));
    }

    private IEnumerator ClearAnimationCoroutine(float delayInSeconds, GameObject animation) {
        yield return new WaitForSeconds(delayInSeconds);

        Destroy(animation);
    }

    private IEnumerator PlayEffectCoroutine(float delayInSeconds, Vector3 position) {
        yield return new WaitForSeconds(delayInSeconds);
        GameObject fx = (GameObject)Instantiate(effectPrefab);
        Transform fxTransform = fx.transform;

        // Keeps the effect prefab's own depth, taking only x and y from the explosion's position.
        position.z = fxTransform.position.z;
        fxTransform.parent = Managers.objectRegistry.levelObjectsTransform;
        fxTransform.position = position;

        // Removes the effect effectLength seconds after it appeared.
        StartCoroutine(ClearAnimationCoroutine(effectLength, fx));
    }

    private void OnExplodePegsBegin() {
        _explodingNearbyPegs = true;
    }

    private void OnExplodePegsEnd() {
        _explodingNearbyPegs = false;
    }
}
