using UnityEngine;

/// <summary>
/// Where one guide particle sits: the simulation-path point it follows and its offset from that point.
/// </summary>
public struct ParticleOffset
{
	public int simulationPathIndex;
	public Vector2 offset;
}
