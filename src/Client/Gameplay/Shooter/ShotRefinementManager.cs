/*
 * Searches for a good aim by randomly sampling shooter angles near the current one, simulating a
 * ball at each and scoring the pegs it touches. RefineShot rotates the active shooter to each
 * sample, scores it with EvaluateShotAwesomeness, and appends it to _shotsToCheck;
 * GetShotAtFractionOfTotalQuality then picks one sample from that list. The list is emptied only
 * by ClearShotList, so samples from earlier RefineShot calls stay in the pool until it is called.
 * Afterwards the shooter is left either at the chosen angle or at its original rotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShotRefinementManager : MonoBehaviour {
    public float singleArmorMultiplier;
    public float tripleArmorMultiplier;
    public float doubleArmorMultiplier = 0.5f;

    public float noOrangeMultiplier = 0.1f;

    public float bluePegWeight = 1;
    public float greenPegWeight = 20;
    public float orangePegWeight = 10;
    public float purplePegWeight = 5;

    private List<ShotDetails> _shotsToCheck = new List<ShotDetails>();

    /// <summary>
    /// Scratch buffers filled by each simulation; EvaluateShotAwesomeness clears them first, so
    /// they only ever hold the latest run.
    /// </summary>
    private HashSet<MonoBehaviour> collisionObjectSet = new HashSet<MonoBehaviour>();
    private List<SexyVector2> collisionPoints = new List<SexyVector2>();

    public void ClearShotList() {
        _shotsToCheck.Clear();
    }

    /// <summary>
    /// Returns the sample with the lowest quality that is still at least fraction of the best
    /// quality. For qualities 4, 10, 7 and fraction 0.6, the goal is 6: the scan starts below the
    /// goal at 4, climbs to 10, then drops to 7, which is still at least 6, so it returns 7. With
    /// fraction 1, it returns the first sample holding the maximum. Returns null when nothing has
    /// been sampled.
    /// </summary>
    private ShotDetails GetShotAtFractionOfTotalQuality(float fraction) {
        if (_shotsToCheck.Count == 0) {
            PDebug.LogError("Calculated shot list is empty");
            return null;
        }

        float maxQuality = 0;
        for (int i = 0; i < _shotsToCheck.Count; i++) {
            if (_shotsToCheck[i].quality > maxQuality) {
                maxQuality = _shotsToCheck[i].quality;
            }
        }
        

        float qualityGoal = fraction * maxQuality;
        float currentBestBufferedQuality = _shotsToCheck[0].quality;
        int chosenShot = 0;
        for (int i = 0; i < _shotsToCheck.Count; i++) {
            float shotQuality = _shotsToCheck[i].quality;
            if (currentBestBufferedQuality >= qualityGoal) {
                if (shotQuality < currentBestBufferedQuality && shotQuality >= qualityGoal) {
                    currentBestBufferedQuality = shotQuality;
                    chosenShot = i;
                }
            } else {
                if (shotQuality > currentBestBufferedQuality) {
                    currentBestBufferedQuality = shotQuality;
                    chosenShot = i;
                }
            }
        }

        return _shotsToCheck[chosenShot];
    }

    public ShotDetails RefineShot(int iterations, float degreeRangeForShotRefinement, float fractionToChoose=1, bool applyImmediate=true) {
        Shooter shooter = Managers.objectRegistry.activeShooter;
        Quaternion originalRotation = shooter.GetRotation();

        float originalRotZ = originalRotation.eulerAngles.z;
        // eulerAngles.z lies in 0..360; folding it into -180..180 (350 becomes -10) lets it be
        // clamped against the signed limit of plus or minus maxRotationDegrees.
        while (originalRotZ > 180) {
            originalRotZ -= 360;
        }
        while (originalRotZ < -180) {
            originalRotZ += 360;
        }

        float prevAngle = originalRotZ;
        Vector3 originalEuler = originalRotation.eulerAngles;
        float originalQuality = EvaluateShotAwesomeness();
        
        for (int i = 0; i < iterations; i++) {
            // The window is centred on prevAngle, which is not updated inside the loop, so every
            // sample is drawn around the starting angle. With maxRotationDegrees 80, prevAngle 70
            // and range 30, samples fall between 55 and 80.
            float minAngle = Mathf.Max(-1 * shooter.maxRotationDegrees, prevAngle - 0.5f * degreeRangeForShotRefinement);
            float maxAngle = Mathf.Min(shooter.maxRotationDegrees, prevAngle + 0.5f * degreeRangeForShotRefinement);

            originalRotZ = UnityEngine.Random.Range(minAngle, maxAngle);
            while (originalRotZ > 180) {
                originalRotZ -= 360;
            }
            while (originalRotZ < -180) {
                originalRotZ += 360;
            }
            
            Vector3 newEulerAngles = new Vector3(originalEuler.x, originalEuler.y, originalRotZ);
            Quaternion quat = Quaternion.Euler(newEulerAngles);
            // The shooter is rotated first so that the simulation, which runs from the active
            // shooter, sees this sampled angle.
            shooter.RotateTo(quat, false);

            float newQuality = EvaluateShotAwesomeness();

            ShotDetails details = new ShotDetails();
            details.angle = originalRotZ;
            details.quality = newQuality;
            _shotsToCheck.Add(details);
        }

        ShotDetails chosenShot = GetShotAtFractionOfTotalQuality(fractionToChoose);

        if (applyImmediate) {
            chosenShot.Apply(shooter);
        } else {
            // Puts the shooter back so the caller can apply the returned shot later.
            shooter.RotateTo(originalRotation, false);
        }
        
        return chosenShot;
    }

    /// <summary>
    /// Simulates one ball for up to 100 steps or 10 seconds, using a step of fixedDeltaTime times
    /// timeStepMultiplier. It then adds the weight of every peg in the collision set; each object
    /// is counted once because it is kept in a set.
    /// </summary>
    public float EvaluateShotAwesomeness() {
        int iterations = 100;
        float maxTimeSec = 10.0f;

        collisionPoints.Clear();
        collisionObjectSet.Clear();

        int numBouncesTillComplete = 0;
        int numDroppedOrange = 0;
        Managers.objectRegistry.activeShooter.SimulateOneBall(Time.fixedDeltaTime * Managers.physLibManager.timeStepMultiplier, maxTimeSec, iterations, collisionPoints, collisionObjectSet, out numBouncesTillComplete, true, null);

        float shotAwesomeness = 0;
        foreach (MonoBehaviour obj in collisionObjectSet) {
            if (obj is FirePit) {
                // Scoring stops at the first FirePit met while enumerating the set, so objects
                // enumerated after it add nothing.
                break;
            } else if (obj is Peg) {
                Peg peg = (Peg)obj;
                float objectWeight = 0;
                switch (peg.type) {
                    case Peg.Type.Default:
                        objectWeight = bluePegWeight;
                        break;
                    case Peg.Type.Green:
                        objectWeight = greenPegWeight;
                        break;
                    case Peg.Type.Red:
                        objectWeight = orangePegWeight;
                        // Only unarmored orange pegs count toward numDroppedOrange; an armored
                        // orange still adds its scaled weight.
                        if (!peg.IsArmored) {
                            numDroppedOrange++;
                        }
                        break;
                    case Peg.Type.Purple:
                        objectWeight = purplePegWeight;
                        break;
                }

                // Each armor layer maps to its own multiplier; for example, an orange peg with
                // full armor scores 10 × 0.5 = 5 with the defaults.
                if (peg.IsArmored) {
                    switch (peg.armorType) {
                        case Peg.ArmorType.Goop:
                        case Peg.ArmorType.HalfArmor:
                            objectWeight *= singleArmorMultiplier;
                            break;
                        case Peg.ArmorType.GoopedHalfArmor:
                        case Peg.ArmorType.FullArmor:
                            objectWeight *= doubleArmorMultiplier;
                            break;
                        case Peg.ArmorType.GoopedFullArmor:
                            objectWeight *= tripleArmorMultiplier;
                            break;
                    }
                }

                shotAwesomeness += objectWeight;
            }
        }

        // With no unarmored orange peg hit, the whole score is scaled down; one blue and one green
        // peg give 21, which becomes 2.1 with the defaults.
        if (numDroppedOrange == 0) {
            shotAwesomeness *= noOrangeMultiplier;
        }

        return shotAwesomeness;
    }
}
