/*
 * Pairs a minimum framerate with the colour used at or above it.
 */
using UnityEngine;

[System.Serializable]
public class FramerateDisplayThreshold
{
	public float minFramerate;
	public Color color;
}
