using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Runs the side shooters for SPAWN_SHOOTERS: previews during the objective banner, tentacle
/// tweens, intro and outro animations, and cleanup.
/// </summary>
public class SpawnedShooterRoot : MonoBehaviour 
{
	public const string INTRO_ANIMATION_NAME = "Intro";
	public const string OUTRO_ANIMATION_NAME = "Outro";
	
    public GameObject[] shooterContainers;			// The shooters container are the GameObject that each of our shooter previews are inside,
														// each contain their respective spawn points.
													
	public GameObject[] shooterPreviewImages;  		// The shooters previews are the GameObject containing the preview sprite,
												 	// they are deactivated when the shooters are spawned, each preview size and rotation must
													// match the respective shooter container.

	public GameObject[] tentacles;					// The tentacles are the GameObject containing the tentacles sprites, they are the one that
													// move up and down during shooter appearance and disappearance.
	
	public float tentacleAngleFrameStep;			// This value is the angle difference between the tentacle frame rotation. It happens because the Shooter
													// uses interpolation to rotate, making the shooter and the tentacles rotation a little bit different.
													// Both the tentacle and the shooter use the rotatePoint as their parent. The value needs to be float and greater
													// than zero or everything will break.
	
	public float tentacleStartPosition;				// This value is the position that the tentaclees are when the shooters are about to appear.
	public float tentacleStopPosition;				// This value is the position that the tentaclees are when the shooters appear.
	public float tentacleMoveTime;					// This value is the time that the tentaclees move from their starting and end position, when the shooters
													// are about to appear and disappear.
	
	public float tentacleOutroDelay;				// This value is the delay that the outro tentacle tween needs to wait before start. Useful for inserting pauses.
	
	public iTween.EaseType tentacleIntroEaseType;	// This value is the type of ease of the tentacle tween, responsible for giving character to the start animation.
	public iTween.EaseType tentacleOutroEaseType;	// This value is the type of ease of the tentacle tween, responsible for giving character to the end animation.
	
	private int _numPreviews;
	private GameObject[] _shooters;
	private bool _shootersCreated = false;
	
	void Start() 
	{	
		// The arrays are indexed by the preview count. shooterContainers and tentacles need at
		// least that many entries.
		_numPreviews = shooterPreviewImages.Length;
		_shooters = new GameObject[_numPreviews];
		
		for (int i = 0; i < _numPreviews; i++)
		{
			shooterContainers[i].SetActive(false);
		}
		
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
	}
	
	private void OnBoardStateChanged(BoardManager.State newState)
	{
		// We want to active the previews when we are in the objective banner state. This makes sure the banner shows up in front of the previews.
		if(newState == BoardManager.State.ObjectiveBanner)
		{
			if (Managers.masterPowersManager.currentMasterPower.masterPowerID == MasterPowersManager.MasterPowerID.SPAWN_SHOOTERS)
			{
				for (int i = 0; i < _numPreviews; i++)
				{
					shooterContainers[i].SetActive(true);
					shooterPreviewImages[i].SetActive(true);
				}
			}
			else
			{
				// The whole root is hidden for any other master.
				gameObject.SetActive(false);
			}
		}
	}
	
	public void CreateShooters(GameObject shooterPrefab)
	{
		// Further calls do nothing until DestroyShooters clears the flag.
		if(_shootersCreated)
			return;
		
		Managers.soundManager.SideCannonsAnimateIn();
		
		for (int i = 0; i < _numPreviews; i++)
		{
			shooterPreviewImages[i].SetActive(false);
			
			GameObject newShooter = Instantiate(shooterPrefab) as GameObject;
		    Transform shooterTransform = newShooter.transform;
		    Transform shooterContainerTransform = shooterContainers[i].transform;
			
			shooterTransform.parent = shooterContainerTransform;
		    shooterTransform.localPosition = new Vector3();
		    shooterTransform.rotation = shooterContainerTransform.rotation;
			
			_shooters[i] = newShooter;
			
			// Each peg overlapping a new shooter receives two OnCollision(null) calls.
			List<Peg> ignoredPegs = newShooter.GetComponent<Shooter>().GetCollidingPegs();
			for (int j = ignoredPegs.Count, k = 0; k < j; k++)
			{
				ignoredPegs[k].OnCollision(null);
				ignoredPegs[k].OnCollision(null);
			}
			
			Shooter shooterComponent = newShooter.GetComponent<Shooter>();
			tk2dSpriteAnimator animator = shooterComponent.cannonAnimator;
			
			animator.Play(INTRO_ANIMATION_NAME);
			
			// Unsubscribed in DestroyShooters.
			shooterComponent.rotationEvent += OnShooterRotation;
		}
		
		DoTentacleTween(tentacleStartPosition, tentacleStopPosition, 0f, tentacleIntroEaseType);
		
		_shootersCreated = true;
	}	
	
	private void OnTentacleTweenUpdate(float value)
	{
		// Every tentacle gets the same local y, so all of them move together.
		for (int i = tentacles.Length, j = 0; j < i; j++)
		{
			Transform tentacleTransform = tentacles[j].transform;
			Vector3 newPosition = tentacleTransform.localPosition;
			
			newPosition.y = value;
			tentacleTransform.localPosition = newPosition;
		}
	}
	
	private int GetShooterIndex(GameObject shooterGameObject)
	{
		for (int i = _shooters.Length, j = 0; j < i; j++)
		{
			if(_shooters[j] == shooterGameObject)
				return j;
		}
		
		// -1 means the object is not one of our shooters. OnShooterRotation then leaves every
		// tentacle untouched.
		return -1;
	}
	
	// Change the tentacle frame according to the shooter rotational angle.
	private void OnShooterRotation(GameObject shooterGameObject, float angle)
	{
		int shooterIndex = GetShooterIndex(shooterGameObject);
		int frameIndex = 0;
		
		if(shooterIndex >= 0)
		{
			tk2dSpriteAnimator animator = tentacles[shooterIndex].GetComponent<tk2dSpriteAnimator>();
	    
			// Angles from 0 to 90 use the up clip directly. Other angles use the down clip
			// mirrored as 360 - angle, so 350 becomes 10.
			if (angle >= 0 && angle <= 90)
			{
				animator.Play("TentacleAimUp");
			}
			else
			{
				animator.Play("TentacleAimDown");
				angle = -angle + 360f;
			}
			
			// Paused so the tentacle keeps the frame chosen below instead of playing through the
			// clip.
			animator.Pause();
	    	
			// For example, with a step of 5, an angle of 23 gives 4.6, which floors to frame 4.
			// The result is clamped to the clip's last frame.
			frameIndex = Mathf.FloorToInt(Mathf.Clamp(angle / tentacleAngleFrameStep, 0, (float)(animator.CurrentClip.frames.Length - 1)));
	    	animator.SetFrame(frameIndex);
		}
	}
	
	private void DoTentacleTween(float startPosition, float stopPosition, float delay, iTween.EaseType easeType)
	{
		Hashtable args = new Hashtable();
		args["from"] = startPosition;
		args["to"] = stopPosition;
		args["time"] = tentacleMoveTime;
		args["delay"] = delay;
		args["easetype"] = easeType;
		// iTween calls this method by name on gameObject, so renaming it silently stops the
		// tentacle movement.
		args["onupdate"] = "OnTentacleTweenUpdate";
		args["onupdatetarget"] = gameObject;
		
		iTween.ValueTo(gameObject, args);
	}

	public void DestroyShooters()
	{
		if(!_shootersCreated)
			return;

		Managers.soundManager.SideCannonsAnimateOut();
		
		for (int i = 0; i < _numPreviews; i++)
		{
			GameObject shooter = _shooters[i];
			Shooter shooterComponent = shooter.GetComponent<Shooter>();
			
			tk2dSpriteAnimator animator = shooterComponent.cannonAnimator;
			
			shooterComponent.canCatchBall = false;
			// Rotates by the negative of the current z angle, which brings the shooter back to
			// zero.
			shooterComponent.Rotate(-shooterComponent.rotationPoint.transform.localRotation.eulerAngles.z, true, float.MaxValue);
			shooterComponent.rotationEvent -= OnShooterRotation;
			
			// Only the last animation will have the shooter destroy registered.
			if (i == _numPreviews - 1)
			{
				Managers.boardManager.shotCompleteLock.Acquire(this.gameObject);
				animator.AnimationCompleted += OnShooterOutroFinished;
			}
			
			animator.Play(OUTRO_ANIMATION_NAME);
		}
		
		DoTentacleTween(tentacleStopPosition, tentacleStartPosition, tentacleOutroDelay, tentacleOutroEaseType);
		
		// The flag is cleared now, not when the outro finishes.
		_shootersCreated = false;
	}
    
	/// <summary>
	/// Releases the lock taken in DestroyShooters and restores canCatchBall before destroying each
	/// shooter. It also reshows the previews for the next spawn.
	/// </summary>
	private void OnShooterOutroFinished(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		Managers.boardManager.shotCompleteLock.Release(this.gameObject);
		animator.AnimationCompleted -= OnShooterOutroFinished;
		
		for (int i = 0; i < _numPreviews; i++)
		{
			Shooter shooterComponent = _shooters[i].GetComponent<Shooter>();
			shooterComponent.canCatchBall = true;
			
			DestroyObject(_shooters[i]);
			
			_shooters[i] = null;
			shooterPreviewImages[i].SetActive(true);
		}
	}
}
