/*
 * Declares a nested line type holding two endpoints and a colour. It also holds static state
 * shared by every instance: a line list, an enable flag, button colliders, a line material and an
 * instance reference.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugDraw : MonoBehaviour
{
	private const float updateFrequency = 1.0f;
	private Vector2 _lastTouchPos = Vector2.zero;

	private class DebugLine
	{
		public Vector3 start;
		public Vector3 end;
		public Color color;

		public DebugLine(Vector3 start, Vector3 end, Color color)
		{
			this.start = start;
			this.end = end;
			this.color = color;
		}
	}
	
	private static List<DebugLine> lines = new List<DebugLine>();
	private static bool _isDebugDrawingEnabled = false;
	private static List<BoxCollider> _buttonColliders = null;
	private static Material _lineMaterial = null;
	private static DebugDraw _instance = null;
}
