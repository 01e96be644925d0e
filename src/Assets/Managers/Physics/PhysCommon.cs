/// <summary>
/// Shared physics constants, a shape-type enum and small float helpers for squaring, squared
/// distance and wrapping angles.
/// </summary>
public class PhysCommon {
	public const float PHYS_MaxFloat = 3.402823466E+38F;
	public const float PHYS_Epsilon = 0.0017857143f;
	public const float PHYS_PI = 3.14159274f;
	public const float PHYS_PI_DIV_2 = 1.57079637f;
	public const float PHYS_PI_DIV_4 = 0.7853982f;
	public const int PHYS_NUM_CHECKS_PER_TIME_UNIT = 10;
	public const float PHYS_DEFAULT_TIME_UNIT = 0.02f;
	public const float PHYS_COLLISION_TOL = 3.5714285f;
	public const float PHYS_INFINITE_MASS = 1000000000000f;
	public static float PHYS_MAX_VELOCITY = 100f;

	public enum PhysShapeType {
		ePhysShapeType_Circle,
		ePhysShapeType_Line,
		ePhysShapeType_Poly,
		/// <summary>
		/// COUNT tracks the number of real shape types above and is not a shape itself.
		/// </summary>
		ePhysShapeType_COUNT
	};

	public static float square(float x) { return x * x; }
	public static int square(int x) { return x * x; }

	public static float distsqr(float x1, float y1, float x2, float y2) {
		return square((x2) - (x1)) + square((y2) - (y1));
	}

	public static float GetCanonicalAngleRad(float theRad) {
		// Angles already in [0, 2π) pass through; others use %, which keeps the sign, so 7 becomes
		// about 0.717 but -1 stays -1.
		return (theRad >= 0 && theRad < 6.28318548f) ? theRad : (theRad % 6.28318548f);
	}
}
