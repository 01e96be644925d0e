/*
 * Holds one sampled aim, a z angle in degrees with its score, and turns it into a shooter rotation
 * that keeps the shooter's current x and y angles.
 */
using UnityEngine;

public class ShotDetails {
    public float angle;
    public float quality;

    public void Apply(Shooter shooter) {
        shooter.RotateTo(GetRotation(shooter), false);
    }

    public Quaternion GetRotation(Shooter shooter) {
        Quaternion originalRotation = shooter.GetRotation();
        Vector3 originalEuler = originalRotation.eulerAngles;
        Vector3 newEulerAngles = new Vector3(originalEuler.x, originalEuler.y, angle);
        return Quaternion.Euler(newEulerAngles);
    }
}
