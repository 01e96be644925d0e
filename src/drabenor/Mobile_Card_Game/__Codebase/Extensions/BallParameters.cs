using System;
using UnityEngine;

/// <summary>
/// How the growing ball behaves at one of its sizes (GrowingBall.ballParametersPerSize).
/// </summary>
[Serializable]
public class BallParameters
{
	public float pegCrumbleDelay;
	public float restitution;
	public float ballVelocityFactor = 1f;
	public string overrideSpriteName;
	public Vector3 overrideSpriteScale;
	public int explosionHits;
	public float explosionRadius;
	public GameObject explosionFX;
}
