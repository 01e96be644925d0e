using UnityEngine;

/// <summary>
/// The board scene's objects that the managers and gameplay code reach, set on the Managers object.
/// </summary>
public class ObjectRegistry : MonoBehaviour
{
	// Scene structure
	public GameObject root;
	public GameObject levelObjects;
	public GameObject floor;
	public GameObject ceiling;
	public GameObject leftWall;
	public GameObject rightWall;

	// Shooting
	public Shooter primaryShooter;
	public Shooter secondaryShooter;
	public SpawnedShooterRoot spawnedShooterRoot;
	public TouchTargetController touchTarget;
	public TouchTargetController wheel;
	public Bucket bucket;
	public BonusBuckets bonusBuckets;
	public CoinFlip coinFlip;
	public BallReturnedPrompt ballReturnedPrompt;

	// HUD
	public tk2dTextMesh ballCounterText;
	public tk2dTextMesh defaultBallCounterText;
	public tk2dTextMesh yourBallCounterText;
	public tk2dTextMesh bossBallCounterText;
	public ScoreUIController scoreUI;
	public ScoreUIController playerScoreUI;
	public ScoreUIController bossScoreUI;
	public StarMeter starMeter;
	public GameObject bossScoreMeter;
	public ObjectivesUIController objectivesUI;

	// Fever
	public FeverMeter feverMeter;
	public FeverRainbow feverRainbow;
	public FeverScoreTally feverScoreTally;
	public FeverStarUI feverStarUI;
	public FeverMasterTV masterTVScreen;
	public Camera feverUICamera;
	public UltraExtremeFeverText ultraExtremeFeverText;

	public Transform levelObjectsTransform
	{
		get { return levelObjects.transform; }
	}

	/// <summary>The shooter in play: a secondary shooter while one is set, else the primary one.</summary>
	public Shooter activeShooter
	{
		get { return (secondaryShooter != null) ? secondaryShooter : primaryShooter; }
	}
}
