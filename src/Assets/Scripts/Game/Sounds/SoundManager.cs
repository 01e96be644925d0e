/*
 * Turns game events into calls on the AkSoundEngine API: it posts named sound events, sets RTPC
 * game parameters such as ObjectPan, and pushes a CurrentAudioState state and matching music
 * states to MusicManager. Start finds the SoundEngine object and the shooter, then subscribes to
 * board, master power, boost and objective events, and OnDestroy unsubscribes the same handlers.
 * OnStateChanged keeps CurrentAudioState in step with the board. Several coroutines read that
 * field to decide when to stop sampling the cannon angle or the super guide. Per-shot counters
 * feed peg and bumper RTPCs and are reset on ShotComplete. An objective tracker switches the music
 * to LastPeg once, when a single objective remains.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// PlayBLASTLetterPopup triggers a device vibration when the running letter count reaches
	/// exactly this value.
	/// </summary>
	public const int BLAST_VIBRATE_COUNT = 5;

	/// <summary>
	/// Objectives still to complete. It holds -1 until SetLevelObjective runs. It is forced to 0
	/// once the LastPeg music has been triggered, and UpdateLevelObjectives returns early on 0, so
	/// that music change happens at most once per level.
	/// </summary>
	private int objectivesLeft = -1;
	private int objectivesGoal = -1;
	/// <summary>
	/// Peg hits in the current shot, counting armored and unarmored hits. It is sent as the
	/// PegHitCounter RTPC and cleared by OnStateChanged on ShotComplete.
	/// </summary>
	private int pegCounter = 0;
	private int bumperCounter = 0;
	/// <summary>
	/// Green peg hits in the current shot. Any green hit after the first in the same shot also
	/// plays the double-green event.
	/// </summary>
	private int doubleGreenCounter = 0;
	/// <summary>
	/// Starts at 1 so that the first PlayStarPopIn call maps to Play_Star_01.
	/// </summary>
	private int starCounter = 1;
	private LevelObjective CurrentLevelObjective;

    /// <summary>
    /// The ToString names of these values are passed to AkSoundEngine.SetState and MusicManager, so
    /// renaming a member changes the state string the sound engine receives.
    /// </summary>
    public enum AudioStates
    {
		IntroDialog 					= 0,
		ObjectiveBanner 				= 1,
		InstructionsDialog 				= 2,
		RevealBoard						= 3,
		BeforeFirstShot 				= 4,
		ReadyToShoot 					= 5,
		ReadyToShootFromSecondaryCannon = 6,
		ShotInProgress 					= 7,
		ShotComplete 					= 8,
		AboutToLose 					= 9, 
		LastPeg 						= 10,
		FeverMode 						= 11,
		LevelFinished 					= 12,
		PointOfLoss 					= 13,
		Lose 							= 14,
		LoadingLevel 					= 15,
		MetaMap 						= 16,
		Boss_Loading_Level 				= 17,
		Boss_Win						= 18, 
		Boss_Lose						= 19,
		NoState 						= 20
    }

    /// <summary>
    /// Used only inside this class to choose how UpdateLevelObjectives derives objectivesLeft.
    /// </summary>
    private enum ObjectiveType 
    {
		RedPeg 				= 0, 
		DropTheThing 		= 1, 
		EggHatcher 			= 2, 
		Other 				= 3
    }

    /// <summary>
    /// Written by OnStateChanged and HandleCameraZoom. Coroutines poll it: UpdateCannonRotationRTPC
    /// and CheckSuperGuideBoostShotFired stop once it leaves ReadyToShoot, and FirePitBurnBall and
    /// StyleShot are ignored outside ShotInProgress and ShotComplete.
    /// </summary>
    private AudioStates CurrentAudioState;
    
    private Shooter shooter;
    private GameObject bucket;
	private GameObject SoundEngine;
    private MusicManager musicManager;
    private SoundBankManager soundBankManager;

    // ------------------------------------------------------ // TIME BOMB
	private int timeBombShotsLeft = 0;
    
    // ------------------------------------------------------ // MASTER POWERS
	private MasterPowersManager.MasterPowerID CurrentMasterPower;
	/// <summary>
	/// Set and cleared by the master power activate and deactivate handlers. The cannon shot and
	/// peg hit extras for specific masters only play while it is true.
	/// </summary>
	private bool MasterPowerActive = false;


    // ------------------------------------------------------ // SUPER GUIDE
	private bool _superGuideIsActive = false;



	private int BLASTletterCount;
    // Setup
    void Awake()
    {
    }

	// Use this for initialization
    void Start ()
    {
		// The SoundEngine object carries both the MusicManager and the SoundBankManager, so it
		// must exist in the scene before Start runs.
		SoundEngine = GameObject.FindGameObjectWithTag("SoundEngine");
		musicManager     = SoundEngine.GetComponent<MusicManager>();
		soundBankManager = SoundEngine.GetComponent<SoundBankManager>();

		shooter = GameObject.FindGameObjectWithTag("shooter").GetComponent<Shooter>();
		bucket = GameObject.FindGameObjectWithTag("bucket");
		// The bucket position RTPC is sampled every 0.1 seconds only when a bucket exists, and
		// OnDestroy cancels that repeat.
		if (bucket != null) {
			InvokeRepeating("UpdateBucketPosition", 0f, 0.1f);
			
		}

		// This object is registered before any event is posted on it. ResetLevelRTPCs clears
		// parameter values left over from a previous level.
		AkSoundEngine.RegisterGameObj(this.gameObject);
		AkSoundEngine.PostEvent("ResetLevelRTPCs", this.gameObject);

		musicManager.UpdateMusicState(AudioStates.LoadingLevel);
		// Every subscription made here has a matching unsubscribe in OnDestroy. Keep the two lists
		// in step when adding handlers.
		Managers.boardManager.OnStateChanged += OnStateChanged;
		Managers.masterPowersManager.OnMasterPowerActivate += HandleOnMasterPowerActivate;
		Managers.masterPowersManager.OnMasterPowerDeactivate += HandleOnMasterPowerDeactivate;
		Managers.masterPowersManager.OnMasterChanged += GetMasterInformation;
		SharedManagers.boostManager.OnBoostActivated += HandleOnBoostActivated;
		SharedManagers.boostManager.OnBoostDeactivated += HandleOnBoostDeactivated;
		Managers.objectivesManager.OnObjectivesInitialized += SetLevelObjective;
    }


	void OnDestroy()
	{
		CancelInvoke ("UpdateBucketPosition");
		// The SoundEngine object is looked up again because it may already be gone during scene
		// teardown. Bank clearing and the global loop stop run only while it is still present.
		GameObject SE = GameObject.FindGameObjectWithTag ("SoundEngine");

		if (SE != null) {
			soundBankManager.ClearLevelSpecificSoundBanks ();
			AkSoundEngine.PostEvent ("Stop_All_Level_Loops", null);
		}

		Managers.boardManager.OnStateChanged -= OnStateChanged;
		Managers.masterPowersManager.OnMasterChanged -= GetMasterInformation;
		Managers.masterPowersManager.OnMasterPowerActivate -= HandleOnMasterPowerActivate;
		Managers.masterPowersManager.OnMasterPowerDeactivate -= HandleOnMasterPowerDeactivate;
		SharedManagers.boostManager.OnBoostActivated -= HandleOnBoostActivated;
		SharedManagers.boostManager.OnBoostDeactivated -= HandleOnBoostDeactivated;
		Managers.objectivesManager.OnObjectivesInitialized -= SetLevelObjective;
	}

	public void IntroDialogOpen()
	{

	}

	/// <summary>
	/// A win only plays the dialog sound. A loss also moves the music to the Lose state.
	/// </summary>
	public void PostDialogOpen(bool success)
	{
		if (success) {
			AkSoundEngine.PostEvent("Play_Level_Win_Dialog", this.gameObject);	
		}
		else {
			AkSoundEngine.PostEvent("Play_Level_Lose_Dialog", this.gameObject);				
			musicManager.UpdateMusicState(AudioStates.Lose);
		}
	}

	public void ReloadingLevel() {
		musicManager.UpdateMusicState(AudioStates.LoadingLevel);
	}

	public void LevelPaused()
	{
		AkSoundEngine.PostEvent("Play_UI_Pause", this.gameObject);
		AkSoundEngine.PostEvent("Level_Paused", null);
	}

	public void LevelUnpaused()
	{
		AkSoundEngine.PostEvent("Level_Unpaused", null);
	}

	public void LoadingNextBossLevel()
	{
		musicManager.BossBattleMusicState(AudioStates.Boss_Loading_Level);
	}

	public void BossBattleOutcome(bool win)
	{
		if (win) { musicManager.BossBattleMusicState(AudioStates.Boss_Win); }
		else { musicManager.BossBattleMusicState(AudioStates.Boss_Lose); }
	}

	// ------------------------------------------------------ // NEW
	public void RemixDialogOpen()
	{
		AkSoundEngine.PostEvent("Play_Remix_Dialog_Open", this.gameObject);
	}

	public void RemixSpinStart()
	{
		AkSoundEngine.PostEvent("Play_Remix_Spin_Start", this.gameObject);
	}

	private bool remixTicked = false;

	/// <summary>
	/// Plays one tick each time the fractional part of distance crosses 0.09 within each eighth of
	/// a unit. For example, a distance of 2.34 gives 0.34 % 0.125 = 0.09, which is at the
	/// threshold, so it ticks. The remixTicked latch then holds until the value drops back below
	/// 0.09 in the next eighth, so each crossing produces exactly one tick.
	/// </summary>
	public void RemixSpinTick(float distance)
	{
		float d_normalized = (distance % 1f) % 0.125f;

		float checkValue = 0.09f;

		if (d_normalized >= checkValue && !remixTicked) {
			AkSoundEngine.PostEvent("Play_Remix_Spin_Tick", this.gameObject);
			remixTicked = true;
		}
		else if (d_normalized < checkValue && remixTicked){
			remixTicked = false;
		}

	}

	public void RemixSpinStop(MasterPowersManager.MasterPowerID master)
	{
		AkSoundEngine.PostEvent("Play_Remix_Spin_Stop", this.gameObject);
	}

	// ------------------------------------------------------ // MASTER POWERS
	public void MasterDialogBoxOpen(MasterDialogData data)
	{
		// The event name is "Play_" followed by the master sprite prefab's name, so a renamed
		// prefab needs a sound event with the new name.
		AkSoundEngine.PostEvent(string.Format("Play_" + data.masterSpritePrefab.name), this.gameObject);
	}

	/// <summary>
	/// Reads the current master from MasterPowersManager. It runs on OnMasterChanged and again on
	/// activation, so CurrentMasterPower stays current even if activation happens without a change
	/// event.
	/// </summary>
	private void GetMasterInformation()
	{
		CurrentMasterPower = Managers.masterPowersManager.currentMasterPower.masterPowerID;
	}
    
	private void HandleOnMasterPowerActivate()
	{
		MasterPowerActive = true;	
		GetMasterInformation();
	}
    
	/// <summary>
	/// CurrentMasterPower is left unchanged here, so the switch sees the master whose power just
	/// ended. For SONIC_SCREAM it stops the inhale loop and the cannon sampling that
	/// BatrinaBreathGuide started.
	/// </summary>
	private void HandleOnMasterPowerDeactivate()
	{
		MasterPowerActive = false;

		switch (CurrentMasterPower) 
		{
			case MasterPowersManager.MasterPowerID.SONIC_SCREAM:
				AkSoundEngine.PostEvent("Stop_Bat_Inhale_Loop", this.gameObject);
				StopCoroutine("UpdateCannonRotationRTPC");
				break;
			default: 
				break;
		}
	}

	public void SideCannonsAnimateIn()
	{
		AkSoundEngine.PostEvent("Play_Side_Cannons_Animate_In", this.gameObject);
	}

	public void SideCannonsAnimateOut()
	{
		AkSoundEngine.PostEvent("Play_Side_Cannons_Animate_Out", this.gameObject);
	}

	/// <summary>
	/// Starts a loop that lasts until the master power is deactivated. UpdateCannonRotationRTPC
	/// feeds it cannon angle and speed while the board is ReadyToShoot.
	/// </summary>
	public void BatrinaBreathGuide()
	{
		AkSoundEngine.PostEvent("Play_Bat_Inhale_Loop", this.gameObject);
		StartCoroutine("UpdateCannonRotationRTPC");
	}

	public void ShelldonSlimeBallHit(Peg _peg, PhysShape _toucher, bool isArmored)
	{
		// ObjectPan is set globally, so the pan must be set before the event is posted for the
		// event to pick up this peg's x position.
		AkSoundEngine.SetRTPCValue("ObjectPan", _peg.transform.position.x);
		AkSoundEngine.PostEvent("Play_Shelldon_Slime_Ball_Hit_Peg", _peg.gameObject);
	}

	public void ShelldonSlimeDrip(GameObject _peg)
	{
		AkSoundEngine.SetRTPCValue("ObjectPan", _peg.transform.position.x);
		AkSoundEngine.PostEvent("Play_Shelldon_Slime_Drip", _peg.gameObject);
	}

	public void ShelldonGoopGuide(bool isActive)
	{
		if (isActive) {
			AkSoundEngine.PostEvent("Play_Shelldon_Pre_Shot_Loop", this.gameObject);
			StartCoroutine("UpdateCannonRotationRTPC");
		}
		else {
			AkSoundEngine.PostEvent("Stop_Shelldon_Pre_Shot_Loop", this.gameObject);
			StopCoroutine("UpdateCannonRotationRTPC");
		}
	}

	/// <summary>
	/// Passing true starts the Bjorn super guide loop and cannon sampling and marks the guide
	/// active. Passing false routes through StopSuperGuide, which also stops the slide guide loop.
	/// </summary>
	public void SuperGuideActive(bool isActive)
	{
		if (isActive) {
			AkSoundEngine.PostEvent("Play_Bjorn_Super_Guide_Loop", this.gameObject);
			StartCoroutine("UpdateCannonRotationRTPC");	
			_superGuideIsActive = true;
		}
		else {
			StopSuperGuide();
		}
	}

	private void StopSuperGuide()
	{
		if (!_superGuideIsActive) {
			return;
		}

		AkSoundEngine.PostEvent("Stop_Bjorn_Super_Guide_Loop", this.gameObject);
		AkSoundEngine.PostEvent("Stop_Bjorn_Slide_Guide_Loop", this.gameObject);
		StopCoroutine("UpdateCannonRotationRTPC");	
		_superGuideIsActive = false;
	}
	
	public void BjornSlideGuide(bool isActive)
	{
		if (isActive) {
			AkSoundEngine.PostEvent("Play_Bjorn_Slide_Guide_Loop", this.gameObject);
		}
		else {
			AkSoundEngine.PostEvent("Stop_Bjorn_Slide_Guide_Loop", this.gameObject);		
		}
	}

	/// <summary>
	/// Only some boosts have an activation sound, and the other cases are left empty. SuperGuide
	/// reuses the Bjorn super guide loop and adds a watcher coroutine that stops that loop once the
	/// shot leaves ReadyToShoot.
	/// </summary>
	private void HandleOnBoostActivated(Boost.BoostType _boost)
	{
		switch (_boost) 
		{
			case Boost.BoostType.CrewGateDeferred:
				break;
			case Boost.BoostType.ExtraBalls:
				AkSoundEngine.PostEvent("Play_Boost_Extra_Ball", this.gameObject);
				break;
			case Boost.BoostType.ExtraBallsPointOfLoss:
				AkSoundEngine.PostEvent("Play_Boost_Extra_Ball_POL", this.gameObject);
				break;
			case Boost.BoostType.ExtraGreenPegs:
				break;
			case Boost.BoostType.ExtraLivesDeferred:
				break;
			case Boost.BoostType.ExtraPurplePegs:
				AkSoundEngine.PostEvent("Play_Boost_Extra_Purple_Peg_Added", this.gameObject);
				break;
			case Boost.BoostType.RainbowBall:
				break;
			case Boost.BoostType.RingOfFire:
				break;
			case Boost.BoostType.SuperGuide:
				AkSoundEngine.PostEvent("Play_Bjorn_Super_Guide_Loop", this.gameObject);
				StartCoroutine("UpdateCannonRotationRTPC");
				StartCoroutine("CheckSuperGuideBoostShotFired");
				break;
			case Boost.BoostType.SuperMaster:
				break;
			case Boost.BoostType.TimeBombExtender:
				AkSoundEngine.PostEvent("Play_Boost_Time_Bomb_Extender", this.gameObject);
				break;
			case Boost.BoostType.Unknown:
				break;
			default: 
				break;
		}
	}

	/// <summary>
	/// Stops the loops that were started either at activation or when the matching ball was
	/// created. The Stop*Position coroutines are stopped by name, which only reaches coroutines
	/// started with the same string.
	/// </summary>
	private void HandleOnBoostDeactivated(Boost.BoostType _boost)
	{
		switch (_boost) 
		{
			case Boost.BoostType.RainbowBall:
				AkSoundEngine.PostEvent("Stop_Boost_RainbowBall_Loop", this.gameObject);
				StopCoroutine("UpdateRainbowBallPosition");
				break;
			case Boost.BoostType.RingOfFire:
				AkSoundEngine.PostEvent("Stop_Boost_Fireball_Loop", this.gameObject);
				StopCoroutine("UpdateFireballPosition");
				break;
			case Boost.BoostType.SuperGuide:
				AkSoundEngine.PostEvent("Stop_Bjorn_Super_Guide_Loop", this.gameObject);
				StopCoroutine("UpdateCannonRotationRTPC");	
				StopCoroutine("CheckSuperGuideBoostShotFired");
				break;
			default: 
				break;
		}
	}
	
	// ------------------------------------------------------ // PLAY EVENT METHODS
	public void RainbowBallHitPeg(GameObject ball)
	{
		// Each ball is registered before its event is posted so the engine can position that sound
		// on the ball object.
		AkSoundEngine.RegisterGameObj(ball);
		AkSoundEngine.SetRTPCValue("ObjectPan", ball.transform.position.x);
		AkSoundEngine.PostEvent("Play_Boost_RainbowBall_Hit_Peg", ball);
	}
	
	public void RainbowBallCreated(GameObject ball)
	{
		AkSoundEngine.RegisterGameObj(ball);
		AkSoundEngine.PostEvent("Play_Boost_RainbowBall_Loop", ball);
		
		// Started by string name so that HandleOnBoostDeactivated can stop it with StopCoroutine
		// using the same name.
		StartCoroutine("UpdateRainbowBallPosition", ball);
	}
	
	/// <summary>
	/// Samples the ball's x into ObjectPan every 0.05 seconds. When the ball is destroyed, Unity's
	/// null check ends the loop, and the rainbow loop stop is then posted on this object.
	/// </summary>
	private IEnumerator UpdateRainbowBallPosition(GameObject ball)
	{
		while (ball != null)
		{
			AkSoundEngine.SetRTPCValue("ObjectPan", ball.transform.position.x);
			
			yield return new WaitForSeconds(0.05f);
		}
		
		StopCoroutine("UpdateRainbowBallPosition");
		AkSoundEngine.PostEvent("Stop_Boost_RainbowBall_Loop", this.gameObject);
	}
	
	
	public void FireballHitPeg(GameObject ball)
	{
		AkSoundEngine.RegisterGameObj(ball);
		AkSoundEngine.SetRTPCValue("ObjectPan", ball.transform.position.x);
		AkSoundEngine.PostEvent("Play_Boost_Fireball_Hit_Peg", ball);
	}
	
	public void FireballCreated(GameObject ball)
	{
		AkSoundEngine.RegisterGameObj(ball);
		AkSoundEngine.PostEvent("Play_Boost_Fireball_Loop", ball);
		
		StartCoroutine("UpdateFireballPosition", ball);
	}
	
	/// <summary>
	/// Same pattern as the rainbow ball: the pan is sampled every 0.05 seconds until the ball is
	/// destroyed, and then the fireball loop is stopped.
	/// </summary>
	private IEnumerator UpdateFireballPosition(GameObject ball)
	{
		while (ball != null)
		{
			AkSoundEngine.SetRTPCValue("ObjectPan", ball.transform.position.x);
			
			yield return new WaitForSeconds(0.05f);
		}
		
		StopCoroutine("UpdateFireballPosition");
		AkSoundEngine.PostEvent("Stop_Boost_Fireball_Loop", this.gameObject);
	}


	/// <summary>
	/// Polls every 0.1 seconds. As soon as the board leaves ReadyToShoot (normally when the shot
	/// starts), it stops the boost's super guide loop and cannon sampling.
	/// </summary>
	private IEnumerator CheckSuperGuideBoostShotFired()
	{
		while (CurrentAudioState == AudioStates.ReadyToShoot) {
			yield return new WaitForSeconds(0.1f);
		}

		AkSoundEngine.PostEvent("Stop_Bjorn_Super_Guide_Loop", this.gameObject);
		StopCoroutine("UpdateCannonRotationRTPC");	
		StopCoroutine("CheckSuperGuideBoostShotFired");
	}
	
	
	public void GreenPegCreated(Peg peg)
	{
		AkSoundEngine.SetRTPCValue("ObjectPan", peg.transform.position.x);
		AkSoundEngine.PostEvent("Play_Boost_Extra_Green_Peg_Added", this.gameObject);
	}
	
	public void EggNetDestroyed()
	{
		AkSoundEngine.PostEvent("Play_Boost_Egg_Net_Destroyed", this.gameObject);
	}
	
	/// <summary>
	/// Armored hits are skipped here and handled by RespondToArmoredPegHitByBall instead, so each
	/// hit is counted once. The MIDI note comes from MusicManager, and the per-shot counter rises
	/// by one per hit.
	/// </summary>
	public void RespondToPegHitByBall(Peg peg, PhysShape physShape, bool _wasArmored)
	{
		if (peg != null && physShape != null && !_wasArmored) {
			
			int midiNote = musicManager.GetPegHitMidiNote();
			
			this.pegCounter++;
			AkSoundEngine.SetRTPCValue("PegMidiNote", midiNote);
			AkSoundEngine.SetRTPCValue("PegHitCounter", pegCounter);
			AkSoundEngine.SetRTPCValue("ObjectPan", peg.transform.position.x);
			AkSoundEngine.PostEvent("Play_Peg_Hit", peg.gameObject);

			switch (peg.type) {
				case Peg.Type.Red:
					AkSoundEngine.PostEvent("Play_Peg_Hit_Red", peg.gameObject);
					// Red peg hits drive the LastPeg music check through UpdateLevelObjectives.
					UpdateLevelObjectives(ObjectiveType.RedPeg);
					break;
				case Peg.Type.Green:
					AkSoundEngine.PostEvent("Play_Peg_Hit_Green", peg.gameObject);
					// The counter is still 0 on the first green hit of a shot, so only the second
					// and later green hits add the double-green layer.
					if (doubleGreenCounter > 0) {
						AkSoundEngine.PostEvent("Play_Peg_Hit_Double_Green", peg.gameObject);
					}
					if (CurrentMasterPower == MasterPowersManager.MasterPowerID.JIMMY) {
						AkSoundEngine.PostEvent("Play_Jimmy_Peg_Hit_Green", peg.gameObject);
					}
					doubleGreenCounter++;
					break;
				case Peg.Type.Purple:
					AkSoundEngine.PostEvent("Play_Peg_Hit_Purple", peg.gameObject);
					break;
				case Peg.Type.Bonus:
					break;
			}

			// The Blueberry extra plays for any peg type, but only while the power is active.
			if (MasterPowerActive && CurrentMasterPower == MasterPowersManager.MasterPowerID.BLUE_YOURSELF) {
				AkSoundEngine.PostEvent("Play_Blueberry_Power_Peg_Hit", peg.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Shares the counter, MIDI note and pan with unarmored hits, then adds a break sound chosen by
	/// armor type. Other armor types get only the base hit.
	/// </summary>
	public void RespondToArmoredPegHitByBall(Peg peg, PhysShape physShape)
	{
		if (peg != null && physShape != null) {
			
			int midiNote = musicManager.GetPegHitMidiNote();
			
			this.pegCounter++;
			AkSoundEngine.SetRTPCValue("PegMidiNote", midiNote);
			AkSoundEngine.SetRTPCValue("PegHitCounter", pegCounter);
			AkSoundEngine.SetRTPCValue("ObjectPan", peg.transform.position.x);
			AkSoundEngine.PostEvent("Play_Peg_Hit", peg.gameObject);
			
			if (peg.armorType == Peg.ArmorType.Goop) {
				AkSoundEngine.PostEvent("Play_Break_Peg_Goo", peg.gameObject);
			}
			else if (peg.armorType == Peg.ArmorType.FullArmor) {
				AkSoundEngine.PostEvent("Play_Break_Peg_Armor", peg.gameObject);
			}
		}
	}


	/// <summary>
	/// Filters out weak or unwanted contacts, picks one event name and one object to sound it on
	/// from the pair of physics types, then posts the event with ImpactForce and ObjectPan. Any
	/// impact below 0.2 is ignored. Peg collidees need at least 0.5. Ball-into-peg contacts and
	/// LinePhysics collidees are dropped.
	/// </summary>
	public void HandleCollision(PhysShape collider, PhysShape collidee, float impactParameter)
	{
		if (impactParameter < 0.2f) {
			return;
		}

		PegglePhysicsComponent colliderObject = collider.GetUserData () as PegglePhysicsComponent;
		PegglePhysicsComponent colliderObjectCollidee = collidee.GetUserData () as PegglePhysicsComponent;
		
		if (colliderObjectCollidee is Peg && colliderObject is Ball) {
			return;
		}

		if (impactParameter < 0.5f && colliderObjectCollidee is Peg) {
			return;
		}

		if (colliderObjectCollidee is LinePhysics) {
			return;
		}




		GameObject go_collider = null;
		GameObject go_collidee = null;
		GameObject primaryObject = null;
		string SoundEvent = string.Empty;

		PegglePhysicsComponent pc_collider = collider.GetUserData () as PegglePhysicsComponent;
		PegglePhysicsComponent pc_collidee = collidee.GetUserData () as PegglePhysicsComponent;

		if (pc_collider != null) {
			go_collider = pc_collider.gameObject;
		}
		if (pc_collidee != null) {
			go_collidee = pc_collidee.gameObject;
		}

		// ------------------------------------------------------ // OBJECTIVES
		if (((colliderObject is EggHatcher) && (colliderObjectCollidee is Ball)) ||
		    ((colliderObject is Ball) && (colliderObjectCollidee is EggHatcher)) )
		{
			UpdateLevelObjectives(ObjectiveType.EggHatcher);
		}

		
		// ------------------------------------------------------ // Ball 
		if (colliderObject is Ball) {

			if (colliderObjectCollidee is Bumper) {
				return;						
			}

			if (colliderObjectCollidee is Bucket) {
				return;		
			}

			if (colliderObjectCollidee is Key) {
				return;		
			}

			if (colliderObjectCollidee is ExplodingBarrel) {
				return;	
			}

			if (colliderObjectCollidee is FirePit) {
				return;	
			}
			
			if (colliderObjectCollidee is TimeBomb) {
				SoundEvent = "Play_Ball_Hit_Time_Bomb"; 
				primaryObject = go_collidee;
			}

			if  (colliderObjectCollidee is DroppableThing) {
				SoundEvent = "Play_Ball_Hit_Gem";
				primaryObject = go_collidee;
			}

			if (colliderObjectCollidee is Baddie) {
				SoundEvent = "Play_Ball_Hit_Baddie";
				primaryObject = go_collidee;
			}

			if (colliderObjectCollidee is ToggleButton) {
				SoundEvent = "Play_Ball_Hit_Toggle_Button";
				primaryObject = go_collidee;
			}

		}

		// ------------------------------------------------------ // EGG HATCHER
		if (colliderObject is EggHatcher) {
			if (colliderObjectCollidee is Ball) {
				return;
			}

			if (colliderObjectCollidee is Peg) {
				SoundEvent = "Play_Egg_Hit_Peg";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is Bucket) {
				SoundEvent = "Play_Egg_Hit_Bucket";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is TimeBomb) {
				SoundEvent = "Play_Egg_Hit_Time_Bomb";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is FirePit) {
				SoundEvent = "Play_Egg_Hit_Fire_Pit";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is ExplodingBarrel) {
				SoundEvent = "Play_Egg_Hit_Exploding_Barrel";
				primaryObject = go_collidee;
			}

		}

		// ------------------------------------------------------ // Drop The Thing
		if (colliderObject is DroppableThing) {
			if (colliderObjectCollidee is Peg) {
				SoundEvent = "Play_Gem_Hit_Peg";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is Ball) {
				SoundEvent = "Play_Ball_Hit_Gem";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is Bucket) {
				SoundEvent = "Play_Gem_Hit_Bucket";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is TimeBomb) {
				SoundEvent = "Play_Gem_Hit_Time_Bomb";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is DroppableThing) {
				SoundEvent = "Play_Gem_Hit_Gem";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is EggHatcher) {
				SoundEvent = "Play_Gem_Hit_Egg";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is FirePit) {
				SoundEvent = "Play_Gem_Hit_Fire_Pit";
				primaryObject = go_collidee;
			}
			if (colliderObjectCollidee is ExplodingBarrel) {
				SoundEvent = "Play_Gem_Hit_Exploding_Barrel";
				primaryObject = go_collidee;
			}
			
		}

		// ------------------------------------------------------ // EXPLODING BARREL
		if (colliderObject is ExplodingBarrel) {
			if (colliderObjectCollidee is Ball) {
				return;			
			}

			if (colliderObjectCollidee is FirePit) {
				return;
			}
			
			if (colliderObjectCollidee is Peg) {
				SoundEvent = "Play_Exploding_Barrel_Hit_Peg";
				primaryObject = go_collider;
			}
			if (colliderObjectCollidee is Bucket) {
				SoundEvent = "Play_Exploding_Barrel_Hit_Bucket";
				primaryObject = go_collider;
			}
			if (colliderObjectCollidee is TimeBomb) {
				SoundEvent = "Play_Exploding_Barrel_Hit_Time_Bomb";
				primaryObject = go_collidee;	
			}	
			if (colliderObjectCollidee is DroppableThing) {
				SoundEvent = "Play_Gem_Hit_Exploding_Barrel";
				primaryObject = go_collider;
			}	
			if (colliderObjectCollidee is ExplodingBarrel) {
				SoundEvent = "Play_Exploding_Barrel_Hit_Exploding_Barrel";
				primaryObject = go_collider;
			}
									
		}


		// ------------------------------------------------------ // SlimeDrop
		if (colliderObject is SlimeDrop) {
			if (colliderObjectCollidee is Peg) {
				SoundEvent = "Play_Shelldon_Slime_Drop_Hit_Peg";
				primaryObject = go_collidee;
			}
		}


		// An empty SoundEvent means no pairing above matched, so nothing is posted.
		if (SoundEvent == string.Empty) {
			return;
		}

		if (primaryObject != null) {
			AkSoundEngine.RegisterGameObj(primaryObject);
		}
		AkSoundEngine.SetRTPCValue("ImpactForce", impactParameter);
		AkSoundEngine.SetRTPCValue("ObjectPan", primaryObject.transform.position.x);
		// The sound falls back to this object when the collidee or collider has no physics
		// component to supply a game object.
		AkSoundEngine.PostEvent(SoundEvent, primaryObject != null ? primaryObject : this.gameObject);
	}
	
	public void OnBucketHit(PhysShape shape)
	{
		float xValue = shape.GetXPos();
		AkSoundEngine.SetRTPCValue("ObjectPan", xValue);
		AkSoundEngine.PostEvent("Play_Bucket_Hit", this.gameObject);
	}	
	
	/// <summary>
	/// The bumper counter climbs through a shot, which lets the BumperHitCounter RTPC vary repeated
	/// bumper hits. OnStateChanged resets it on ShotComplete.
	/// </summary>
	public void OnBumperHit(GameObject Bumper)
	{
		bumperCounter++;
		AkSoundEngine.SetRTPCValue("BumperHitCounter", bumperCounter);
		AkSoundEngine.SetRTPCValue("ObjectPan", Bumper.transform.position.x);
		AkSoundEngine.PostEvent("Play_Bumper_Hit", this.gameObject);
	}

	public void OnKeyHit(GameObject Key)
	{
		AkSoundEngine.SetRTPCValue("ObjectPan", Key.transform.position.x);
		AkSoundEngine.PostEvent("Play_Key_Destroyed", this.gameObject);
	}


	public void HiderToggle(bool isOpen, GameObject hider)
	{
		AkSoundEngine.SetRTPCValue("ObjectPan", hider.transform.position.x);
		if (isOpen) {
			AkSoundEngine.PostEvent("Play_Hider_Open", hider);
		}
		else {
			AkSoundEngine.PostEvent("Play_Hider_Close", hider);
		}
	}

	/// <summary>
	/// The first call for an egg passes false and plays the first crack. A later call passes true
	/// and plays the second crack.
	/// </summary>
	public void EggCrack(bool hasCracked)
	{
		if (!hasCracked) {
			AkSoundEngine.PostEvent("Play_Egg_First_Crack", this.gameObject);
		}
		else {
			AkSoundEngine.PostEvent("Play_Egg_Second_Crack", this.gameObject);
		}
	}

	public void EggDroppedInBucket(GameObject egg)
	{
		AkSoundEngine.RegisterGameObj(egg);
		AkSoundEngine.SetRTPCValue("ObjectPan", egg.transform.position.x);
		AkSoundEngine.PostEvent("Play_Egg_Dropped_In_Bucket", egg.gameObject);
	}

	public void GemInBucket(GameObject gem)
	{
		AkSoundEngine.RegisterGameObj(gem);
		AkSoundEngine.SetRTPCValue("ObjectPan", gem.transform.position.x);
		AkSoundEngine.PostEvent("Play_Gem_In_Bucket", gem.gameObject);
	}


	public void ExplodingBarrelCrack(GameObject barrel)
	{
		AkSoundEngine.RegisterGameObj(barrel);
		AkSoundEngine.SetRTPCValue("ObjectPan", barrel.transform.position.x);
		AkSoundEngine.PostEvent("Play_Barrel_Crack", barrel.gameObject);
	}

	public void ExplodingBarrelExplode(GameObject barrel)
	{
		AkSoundEngine.RegisterGameObj(barrel);
		AkSoundEngine.SetRTPCValue("ObjectPan", barrel.transform.position.x);
		AkSoundEngine.PostEvent("Play_Barrel_Explode", barrel.gameObject);
	}

	/// <summary>
	/// Burn sounds play only during a shot or right after it. In other states the call is ignored.
	/// </summary>
	public void FirePitBurnBall(GameObject pit)
	{
		if (CurrentAudioState != AudioStates.ShotInProgress && 
		    CurrentAudioState != AudioStates.ShotComplete) {
			return;
		}
		
		AkSoundEngine.RegisterGameObj(pit);
		AkSoundEngine.SetRTPCValue("ObjectPan", pit.transform.position.x);
		AkSoundEngine.PostEvent("Play_Fire_Pit_Burn_Ball", pit.gameObject);

	}

	public void FirePitDestroyed(GameObject pit)
	{
		AkSoundEngine.RegisterGameObj(pit);
		AkSoundEngine.SetRTPCValue("ObjectPan", pit.transform.position.x);
		AkSoundEngine.PostEvent("Play_Fire_Pit_Destroyed", pit.gameObject);
	}

	/// <summary>
	/// Starts a short pan-tracking coroutine so the move sound follows the baddie for about half a
	/// second.
	/// </summary>
	public void BaddieMoving(GameObject baddie)
	{
		AkSoundEngine.RegisterGameObj(baddie);
		StartCoroutine("UpdateBaddiePan", baddie);
		AkSoundEngine.PostEvent("Play_Baddie_Move", baddie);
	}


	/// <summary>
	/// Runs only when exactly one red peg or brick remains. While both the ball and that peg exist,
	/// it sends the ball's distance to the stored peg position every 0.05 seconds. With any other
	/// count it ends at once.
	/// </summary>
	private IEnumerator UpdateDistanceToLastRedPeg()
	{
		GameObject ball = GameObject.FindGameObjectWithTag("ball");
		List<Peg> RedPegsLeft = Managers.pegManager.redPegsAndBricks;

		if (RedPegsLeft.Count == 1) {
			Vector3 _lastRedPegPosition = RedPegsLeft[0].transform.position;

			while (ball != null && RedPegsLeft[0] != null) 
			{
				float _distToPeg = Mathf.Abs((ball.transform.position - _lastRedPegPosition).magnitude);
				AkSoundEngine.SetRTPCValue("DistanceToLastRedPeg", _distToPeg);
				
				yield return new WaitForSeconds(0.05f);	
			}		
		}
	}

	/// <summary>
	/// Runs on OnObjectivesInitialized. Both goal and remaining are set to the primary objective's
	/// goal value, which moves objectivesLeft off its -1 start value.
	/// </summary>
	private void SetLevelObjective()
	{
		CurrentLevelObjective = Managers.objectivesManager.GetPrimaryObjective();
		objectivesGoal = CurrentLevelObjective.GetGoalValue();
		objectivesLeft = objectivesGoal;
	}
	
	/// <summary>
	/// Computes how many objectives remain from the objective's current value. When exactly one
	/// remains, it switches the music to LastPeg and pins objectivesLeft at 0 so that change never
	/// repeats. For example, with a red peg goal of 25 and a current value of 23, objectivesLeft is
	/// 25 - 24 = 1, so the music changes.
	/// </summary>
	private void UpdateLevelObjectives(ObjectiveType _objectiveType)
	{
		if (objectivesLeft == 0) {
			return;
		}

		switch (_objectiveType) 
		{
			case ObjectiveType.RedPeg:
				int pegsLeft = CurrentLevelObjective.GetCurrentValue();
				objectivesLeft = objectivesGoal - (pegsLeft + 1);
				break;
			case ObjectiveType.DropTheThing: 
				int gemsLeft = CurrentLevelObjective.GetCurrentValue();
				objectivesLeft = objectivesGoal - (gemsLeft + 1);
				break;
			// Egg count is not offset by one like pegs and gems. When one remains but the
			// hatcher's cracked state is inactive, objectivesLeft is bumped to 2 so the LastPeg
			// music waits. If no object named "Egg Hatcher" exists, the method returns before the
			// LastPeg check.
			case ObjectiveType.EggHatcher: 
				int eggsLeft = CurrentLevelObjective.GetCurrentValue();
				objectivesLeft = objectivesGoal - eggsLeft;
				if (objectivesLeft == 1) {
					GameObject eggHatcher = GameObject.Find("Egg Hatcher");
					if (eggHatcher == null)
						return;
					if (eggHatcher.GetComponent<EggHatcher>().state_cracked.activeInHierarchy == false) {
						objectivesLeft = 2;
					}
				}
				break;
			default:
				break;		
		}

		if (objectivesLeft == 1) {
			musicManager.UpdateMusicState(AudioStates.LastPeg);
			objectivesLeft = 0;
		}
	}

	// ================================================== // _ManageLevelAudioStates
	
	private void OnStateChanged(BoardManager.State _currentState)
	{
		// Board states map one-to-one onto audio states. States without a case leave
		// CurrentAudioState unchanged, but it is still re-sent below.
		switch (_currentState) {
			case BoardManager.State.ShotComplete:
				pegCounter = 0;
				bumperCounter = 0;
				doubleGreenCounter = 0;
				
				// FeverMode, set by HandleCameraZoom, survives ShotComplete so the fever music is
				// not replaced when the shot ends.
				if (CurrentAudioState != AudioStates.FeverMode) {
					CurrentAudioState = AudioStates.ShotComplete;
				}
				break;
			case BoardManager.State.AboutToLose:
				AkSoundEngine.PostEvent("Play_Objective_Failed_Dialog", this.gameObject);	
				CurrentAudioState = AudioStates.AboutToLose;
				break;
			case BoardManager.State.ObjectiveBanner:
				AkSoundEngine.PostEvent("Play_Objective_Banner", this.gameObject);
				CurrentAudioState = AudioStates.ObjectiveBanner;
				break;
			case BoardManager.State.RevealBoard:
				AkSoundEngine.PostEvent("Play_Reveal_Board", this.gameObject);	
				CurrentAudioState = AudioStates.RevealBoard;
				break;
			case BoardManager.State.BeforeFirstShot:
				CurrentAudioState = AudioStates.BeforeFirstShot;
				break;
			case BoardManager.State.InstructionsDialog:
				CurrentAudioState = AudioStates.InstructionsDialog;
				break;
			case BoardManager.State.IntroDialog:
				CurrentAudioState = AudioStates.IntroDialog;
				break;
			case BoardManager.State.ReadyToShoot:
				CurrentAudioState = AudioStates.ReadyToShoot;
				break;
			case BoardManager.State.ReadyToShootFromSecondaryCannon:
				CurrentAudioState = AudioStates.ReadyToShootFromSecondaryCannon;
				HandleBallCaughtInSideCannon();
				break;
			case BoardManager.State.ShotInProgress:
				CurrentAudioState = AudioStates.ShotInProgress;

				// The super guide loop only sounds while aiming, so it is stopped when the shot is
				// fired.
				if (_superGuideIsActive) {
					StopSuperGuide();	
				}

				break;
			case BoardManager.State.LevelFinished:
				CurrentAudioState = AudioStates.LevelFinished;
				break;
		}
		
		// The state string and the music state are pushed on every board state change, including
		// repeats of the same state.
		AkSoundEngine.SetState("CurrentAudioState", CurrentAudioState.ToString());
		musicManager.UpdateMusicState(CurrentAudioState);
	}

	// ================================================== // _CuratedRandomness
	
	public void CuratedRandomnessDisplayText()
	{
		AkSoundEngine.PostEvent("Play_Curated_Randomness_Display_Text", this.gameObject);
	}

	public void CuratedRandomnessShufflePegs()
	{
		AkSoundEngine.PostEvent("Play_Curated_Randomness_Shuffle_Pegs", this.gameObject);
	}

	public void CuratedRandomnessDropPegs()
	{
		AkSoundEngine.PostEvent("Play_Curated_Randomness_Drop_Pegs", this.gameObject);
	}



	public void CoinFlipStart()
	{
		AkSoundEngine.PostEvent("Play_CoinFlip_Start", this.gameObject);
	}

	public void CoinFlipOutcome(bool outcome)
	{
		if (outcome) {
			AkSoundEngine.PostEvent("Play_CoinFlip_Outcome_Positive", this.gameObject);
		}
		else {
			AkSoundEngine.PostEvent("Play_CoinFlip_Outcome_Negative", this.gameObject);
		}
	}

	public void PointOfLoss()
	{
		musicManager.UpdateMusicState(AudioStates.PointOfLoss);	
	}

	public void PegClear(Peg peg)
	{
		AkSoundEngine.SetRTPCValue("ObjectPan", peg.transform.position.x);
		AkSoundEngine.PostEvent("Play_Peg_Clear", peg.gameObject);	
	}

	private void HandleBallCaughtInSideCannon()
	{
		GameObject ball = GameObject.FindGameObjectWithTag("ball");
		AkSoundEngine.RegisterGameObj(ball);
		AkSoundEngine.SetRTPCValue("ObjectPan", ball.transform.position.x);
		AkSoundEngine.PostEvent("Play_Ball_Caught_In_Side_Cannon", ball);
	}
	
	/// <summary>
	/// ZoomIn starts distance tracking to the last red peg. Both zoom-outs stop it. FeverZoomOut
	/// also plays the last-peg and fever text events and switches both the music and the engine
	/// state to FeverMode.
	/// </summary>
	public void HandleCameraZoom(FeverManager.State zoomState)
	{
		switch (zoomState)
		{
			case FeverManager.State.ZoomIn:
				AkSoundEngine.PostEvent("Play_Camera_Zoom_In", this.gameObject);
				StartCoroutine("UpdateDistanceToLastRedPeg");
				break;
			case FeverManager.State.FeverZoomOut:
				PlayOdeToJoy();
				CurrentAudioState = AudioStates.FeverMode;
				musicManager.UpdateMusicState(CurrentAudioState);
				AkSoundEngine.SetState("CurrentAudioState", CurrentAudioState.ToString());
				StopCoroutine("UpdateDistanceToLastRedPeg");
				break;
			case FeverManager.State.MissZoomOut:
				AkSoundEngine.PostEvent("Play_Camera_Zoom_Out_Miss", this.gameObject);
				StopCoroutine("UpdateDistanceToLastRedPeg");
				break;
		}
	}

	/// <summary>
	/// Style shots are only sounded during or just after a shot. DropTheThing and PhoenixHatch
	/// first update the objective count, which can trigger the LastPeg music before their own sound
	/// plays.
	/// </summary>
	public void StyleShot(StyleShotsManager.StyleShot shotType)
	{
		if ((CurrentAudioState != AudioStates.ShotInProgress) && 
		    (CurrentAudioState != AudioStates.ShotComplete)) {
			return;
		}

		// ------------------------------------------------------ // OBJECTIVES

		if (shotType == StyleShotsManager.StyleShot.DropTheThing) {
			UpdateLevelObjectives(ObjectiveType.DropTheThing);
		}		
		if (shotType == StyleShotsManager.StyleShot.PhoenixHatch) {
			UpdateLevelObjectives(ObjectiveType.EggHatcher);
		}



		switch (shotType) 
		{
			case StyleShotsManager.StyleShot.LongShot:
				AkSoundEngine.PostEvent("Play_SS_Long_Shot", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.DoubleLongShot:
				AkSoundEngine.PostEvent("Play_SS_Double_Long_Shot", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.TripleLongShot:
				AkSoundEngine.PostEvent("Play_SS_Triple_Long_Shot", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.SuperLongShot:
				AkSoundEngine.PostEvent("Play_SS_Super_Long_Shot", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.KickTheBucket:
				AkSoundEngine.PostEvent("Play_SS_Kick_The_Bucket", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.ExtremeSlide:
				AkSoundEngine.PostEvent("Play_SS_Extreme_Slide", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.OrangeAttack:
				AkSoundEngine.PostEvent("Play_SS_Orange_Attack", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.CoolClear:
				AkSoundEngine.PostEvent("Play_SS_Cool_Clear", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.FreeBallSkills:
				AkSoundEngine.PostEvent("Play_SS_Free_Ball_Skills", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.LuckyBounce:
				AkSoundEngine.PostEvent("Play_SS_Lucky_Bounce", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.BossBattleBucketBonus:
				AkSoundEngine.PostEvent("Play_SS_Boss_Battle_Bucket_Bonus", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.BossBattleCompleteMiss:
				AkSoundEngine.PostEvent("Play_SS_Boss_Battle_Complete_Miss", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.BossBattleNoOrangePegs:
				AkSoundEngine.PostEvent("Play_SS_Boss_Battle_No_Orange_Pegs", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.PhoenixHatch:
				AkSoundEngine.PostEvent("Play_Phoenix_Hatch", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.DropTheThing:
				AkSoundEngine.PostEvent("Play_SS_Drop_The_Thing", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.DropIntoBucket:
				AkSoundEngine.PostEvent("Play_SS_Drop_Into_Bucket", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.BonusPeg:
				AkSoundEngine.PostEvent("Play_SS_Bonus_Peg", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.BlazeOfGlory:
				AkSoundEngine.PostEvent("Play_SS_Blaze_Of_Glory", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.MegaExtremeSlide:
				AkSoundEngine.PostEvent("Play_SS_Mega_Extreme_Slide", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.DoubleGuide:
				AkSoundEngine.PostEvent("Play_SS_Double_Guide", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.MultiballMadness:
				AkSoundEngine.PostEvent("Play_SS_Multiball_Madness", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.TriplePlay:
				AkSoundEngine.PostEvent("Play_SS_Tripple_Play", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.WallSkillz:
				AkSoundEngine.PostEvent("Play_SS_Wall_Skillz", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.FreeBallFrenzy:
				AkSoundEngine.PostEvent("Play_SS_Free_Ball_Frenzy", this.gameObject);
				break;
			case StyleShotsManager.StyleShot.OffTheWall:
				AkSoundEngine.PostEvent("Play_SS_Off_The_Wall", this.gameObject);
				break;
		}
	}


	/// <summary>
	/// Repeated calls with an unchanged count are ignored, so the countdown sound plays only when
	/// the shots-left number actually changes.
	/// </summary>
	public void TimeBombCountDown(int _count)
	{
		if (_count == timeBombShotsLeft) {
			return;
		}

		timeBombShotsLeft = _count;

		AkSoundEngine.SetRTPCValue("TimeBombCounter", timeBombShotsLeft);
		AkSoundEngine.PostEvent("Play_Time_Bomb_Countdown", this.gameObject);
	}

	public void TimeBombExplode(GameObject bomb)
	{
		AkSoundEngine.RegisterGameObj(bomb);
		AkSoundEngine.SetRTPCValue("ObjectPan", bomb.transform.position.x);
		AkSoundEngine.PostEvent("Play_Time_Bomb_Explode", bomb);
	}

	
	public void PlayFart(int index)
	{
	}
	
	private void PlayOdeToJoy()
	{
		AkSoundEngine.PostEvent("Play_Last_Peg_Hit", this.gameObject);
		AkSoundEngine.PostEvent("Play_Extreme_Fever_Text", this.gameObject);
	}
	
	public void PlayCannonShot()
	{
		AkSoundEngine.PostEvent("Play_cannonshot", this.gameObject);
		
		if ((MasterPowerActive) && (CurrentMasterPower == MasterPowersManager.MasterPowerID.SONIC_SCREAM)) {
			AkSoundEngine.PostEvent("Play_Bat_Scream_Shot", this.gameObject);
		}
	}

	public void PlayPegHit(int nPegsInChain = 0)
	{
		
	}

	
	public void BallInBucket(GameObject ball)
	{
		AkSoundEngine.RegisterGameObj(ball);
		AkSoundEngine.SetRTPCValue("ObjectPan", ball.transform.position.x);
		AkSoundEngine.PostEvent("Play_Ball_In_Bucket", ball);
	}

	public void PlayExtraBall()
	{
		AkSoundEngine.PostEvent("Play_FreeBall", this.gameObject);
	}

	public void BallIntoAbyss(float xPos)
	{
		AkSoundEngine.SetRTPCValue("ObjectPan", xPos);
		AkSoundEngine.PostEvent("Play_Ball_Destroyed", this.gameObject);
	}


    public void StopAllSoundFX()
    {
    }


	public void PlayStarSlideIn()
	{
		AkSoundEngine.PostEvent("Play_Stars_Slide_In", this.gameObject);
	}

	/// <summary>
	/// Maps calls 1 to 3 onto three star events. Later calls play nothing but still raise the
	/// counter, and nothing in this class resets it.
	/// </summary>
	public void PlayStarPopIn()
	{
		switch (starCounter) 
		{
			case 1:
				AkSoundEngine.PostEvent("Play_Star_01", this.gameObject);		
				break;
			case 2:
				AkSoundEngine.PostEvent("Play_Star_02", this.gameObject);		
				break;
			case 3:
				AkSoundEngine.PostEvent("Play_Star_03", this.gameObject);		
				break;
		}

		starCounter++;
	}

	/// <summary>
	/// Pan and height are sampled by two coroutines that end by themselves when the ball is
	/// destroyed. StopBallFeverTrail stops both coroutines by name.
	/// </summary>
	public void StartBallFeverTrail(GameObject ball)
	{
		AkSoundEngine.PostEvent("Play_Ball_Fever_Trail_Start", ball);
		StartCoroutine("UpdateObjectPan", ball);
		StartCoroutine("UpdateObjectHeight", ball);	
	}

	public void StopBallFeverTrail(GameObject ball)
	{
		StopCoroutine("UpdateObjectPan");
		StopCoroutine("UpdateObjectHeight");
		AkSoundEngine.PostEvent("Play_Ball_Fever_Trail_Stop", this.gameObject);
	}

	public void PlayFeverRainbowAnimation()
	{
		AkSoundEngine.PostEvent("Play_Fever_Rainbow", this.gameObject);
	}

	public void PlayFeverHaloCollide(GameObject halo)
	{
		AkSoundEngine.RegisterGameObj(halo);
		AkSoundEngine.SetRTPCValue("ObjectPan", halo.transform.position.x);
		AkSoundEngine.PostEvent("Play_Fever_Halo", halo);
	}

	/// <summary>
	/// The letter count is appended to the event name: the first call posts Play_BLAST_Letter_1,
	/// and the fifth posts Play_BLAST_Letter_5 and vibrates the device.
	/// </summary>
	public void PlayBLASTLetterPopup(GameObject halo)
	{
		BLASTletterCount++;
		AkSoundEngine.SetRTPCValue("ObjectPan", halo.transform.position.x);
		AkSoundEngine.PostEvent("Play_BLAST_Letter_"+BLASTletterCount, halo);
		if(BLASTletterCount == BLAST_VIBRATE_COUNT){
			Platform.Vibrate("BLAST");
		}
	}

	public void PlayFeverScoreTallyStart()
	{
		AkSoundEngine.PostEvent("Play_Fever_Score_Tally_Start", this.gameObject);
	}

	public void PlayFeverScoreTallyStop()
	{
		AkSoundEngine.PostEvent("Play_Fever_Score_Tally_Stop", this.gameObject);
	}

	public void PlayBossScoreTallyStart(bool _playerWon)
	{
		if (_playerWon) {
			AkSoundEngine.PostEvent("Play_Fever_Score_Tally_Start", this.gameObject);
		}
		else {
			AkSoundEngine.PostEvent("Play_Fever_Score_Tally_Start_Lose", this.gameObject);
		}
	}
	
	// ------------------------------------------------------ // COROUTINES 
	private IEnumerator UpdateCannonRotationRTPC()
	{
		// Angles are mapped from 0–360 to a signed range by subtracting 360 from values of 180 or
		// more, so 350 becomes -10. This keeps small left and right turns near zero.
		float _lastRotation = shooter.GetRotation().eulerAngles.z;

		if (_lastRotation >= 180f) {
			_lastRotation = _lastRotation - 360;
		}
		
		while (CurrentAudioState == AudioStates.ReadyToShoot) {

			float _cannonRotation = (shooter.GetRotation().eulerAngles.z);

			if (_cannonRotation >= 180f) {
				_cannonRotation = _cannonRotation - 360;
			}

			AkSoundEngine.SetRTPCValue("CannonPosition", _cannonRotation);

			// Samples are 0.1 seconds apart, so the speed is in degrees per second. For example, a
			// move from -10 to 5 gives 15 / 0.1 = 150.
			float _speed = Mathf.Abs((_cannonRotation - _lastRotation)) / 0.1f;

			_lastRotation = _cannonRotation;

			AkSoundEngine.SetRTPCValue("CannonSpeed", _speed);

			yield return new WaitForSeconds(0.1f);
		}

		StopCoroutine("UpdateCannonRotationRTPC");
	}

	/// <summary>
	/// Sends the baddie's x every 0.05 seconds until the counter reaches 0.5, which gives about ten
	/// samples.
	/// </summary>
	private IEnumerator UpdateBaddiePan(GameObject baddie) 
	{
		float counter = 0f;

		while (counter < 0.5f)
		{
			AkSoundEngine.SetRTPCValue("ObjectPan", baddie.transform.position.x);
			counter += 0.05f;
			yield return new WaitForSeconds(0.05f);
		}
		StopCoroutine("UpdateBaddiePan");
	}

	private IEnumerator UpdateObjectPan(GameObject _object) 
	{
		while (_object != null) 
		{
			AkSoundEngine.SetRTPCValue("ObjectPan", _object.transform.position.x);
			yield return new WaitForSeconds(0.05f);
		}

		// Once the ball is gone during fever, the trail is stopped from here, so it ends even if
		// StopBallFeverTrail is never called from outside.
		if (CurrentAudioState == AudioStates.FeverMode) {
			StopBallFeverTrail(null);
		}
	}
	
	private IEnumerator UpdateObjectHeight(GameObject _object) 
	{
		while (_object != null) 
		{
			// InverseLerp clamps y between -9 and 10 to a 0–1 fraction, and Lerp scales that
			// fraction to 0–10. For example, y = 0.5 gives (0.5 + 9) / 19 = 0.5, which becomes a
			// height of 5.
			float height = Mathf.Lerp(0f, 10f, Mathf.InverseLerp(-9f, 10f, _object.transform.position.y));
			AkSoundEngine.SetRTPCValue("ObjectHeight", height);
			yield return new WaitForSeconds(0.05f);
		}

		if (CurrentAudioState == AudioStates.FeverMode) {
			StopBallFeverTrail(null);
		}
	}

	/// <summary>
	/// Called by name through InvokeRepeating from Start, every 0.1 seconds while the bucket
	/// exists.
	/// </summary>
	private void UpdateBucketPosition()
	{
		AkSoundEngine.SetRTPCValue("BucketPosition", bucket.transform.position.x, null);
	}



	

	/// <summary>
	/// Plays a clip through a Unity AudioSource, but only when the "Enable sound" preference allows
	/// it.
	/// </summary>
	protected void Play(AudioSource source, AudioClip clip, float volume)
	{
		if (Preferences.Should("Enable sound"))
		{
			source.PlayOneShot(clip, volume);
		}
	}
	
	/// <summary>
	/// Plays a music clip only when the "Enable music" preference allows it.
	/// </summary>
	protected void PlayMusic(AudioSource source, AudioClip clip, float volume)
	{
		if (Preferences.Should("Enable music"))
		{
			source.PlayOneShot(clip, volume);
		}
	}

	/// <summary>
	/// With a null object, no pan is set and the event is posted on this object instead.
	/// </summary>
	public void GenericSoundEvent(string EventName, GameObject EventObject)
	{
		if (EventObject != null) {
			AkSoundEngine.SetRTPCValue("ObjectPan", EventObject.transform.position.x);	
		}
		AkSoundEngine.PostEvent(EventName, EventObject == null ? this.gameObject : EventObject);
	}

	public void UpdateObjectPositionRTPC(GameObject thisObject)
	{
		if (thisObject == null) {
			return;	
		}
		AkSoundEngine.SetRTPCValue("ObjectPan", thisObject.transform.position.x);
	}

	/// <summary>
	/// Null or empty event names are ignored, so animation events with no sound assigned post
	/// nothing.
	/// </summary>
	public void PlayAnimationEvent(string EventName, GameObject EventObject)
	{
		if (!string.IsNullOrEmpty(EventName)) {
			AkSoundEngine.PostEvent(EventName, EventObject);
		}
	}
}
