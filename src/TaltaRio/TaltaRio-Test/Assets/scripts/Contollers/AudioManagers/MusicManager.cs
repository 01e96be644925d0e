/*
 * Turns game audio states into a Global_Music_State switch value for Wwise and hands out MIDI
 * notes for peg hits. UpdateMusicState handles normal levels and passes levels in a series to
 * BossBattleMusicState; both update CurrentMusicState, whose enum name is sent as the switch
 * value. ShotCounter, advanced by ShotReset, picks one of twelve chords. User cues reach
 * MusicCallback, which either posts another event or sets a key that GenerateKey expands into
 * currentScale for GetPegHitMidiNote. Start must run first, because keys are parsed against the
 * note-name table it fills.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicManager : MonoBehaviour {

	public bool DebugText;

	/// <summary>
	/// On ShotComplete, a shot whose ShotDuration is shorter than this many seconds does not
	/// advance the chord.
	/// </summary>
	[Range (0f, 10f)]
	public float MinimumShotDuration = 1.0f;
	
	private bool UpdateTimer = false;
	private float ShotDuration = 0f;
	
	/// <summary>
	/// Each entry is a scale name and space-separated semitone steps joined by a colon, such as
	/// Major:2 2 1 2 2 2 1.
	/// </summary>
	public List<string> Scales = new List<string>();
	private bool bossBattleFinished;

	/// <summary>
	/// ToString of these names is sent as the switch value, so renaming a member changes what Wwise
	/// receives. BossBattleMusicState steps through the boss chords with ++, which relies on them
	/// staying consecutive up to Boss_Evil_Ode.
	/// </summary>
	enum MusicStates
	{
		Chord_1,
		Chord_2,
		Chord_3,
		Chord_4,
		Chord_5,
		Chord_6,
		Chord_7,
		Chord_8,
		Chord_9,
		Chord_10,
		Chord_11,
		Chord_12,
		LastPeg,
		LastBall,
		PointOfLoss,
		Fever,
		Lose,
		MetaMap,
		LoadingLevel,
		Boss_Loading_Level,
		Boss_Chord_1 = 21,
		Boss_Chord_2,
		Boss_Chord_3,
		Boss_Chord_4,
		Boss_Chord_5,
		Boss_Chord_6,
		Boss_Chord_7,
		Boss_Chord_8,
		Boss_Chord_9,
		Boss_Chord_10,
		Boss_Chord_11,
		Boss_Evil_Ode,
		Boss_Fever,
		Boss_Win,
		Boss_Lose,
	}
	
	private MusicStates CurrentMusicState;
	
	void Start () 
	{
		// Every MIDI number from 0 to 127 gets its pitch-class name from i % 12, so 60 and 72 are
		// both C.
		for(int i = 0; i < 128; ++i)
		{
			switch(i % 12)
			{
				case 0:
					MidiLookupTable[i] = "C";
					break;
				case 1:
					MidiLookupTable[i] = "C#";
					break;
				case 2:
					MidiLookupTable[i] = "D";
					break;
				case 3:
					MidiLookupTable[i] = "D#";
					break;
				case 4:
					MidiLookupTable[i] = "E";
					break;
				case 5:
					MidiLookupTable[i] = "F";
					break;
				case 6:
					MidiLookupTable[i] = "F#";
					break;
				case 7:
					MidiLookupTable[i] = "G";
					break;
				case 8:
					MidiLookupTable[i] = "G#";
					break;
				case 9:
					MidiLookupTable[i] = "A";
					break;
				case 10:
					MidiLookupTable[i] = "A#";
					break;
				case 11:
					MidiLookupTable[i] = "B";
					break;
			}
		}

		//Split each scale string into its name and intervals
		char[] splitChar2 = {':'};
		foreach (string s in Scales) 
		{
			_scales.Add(s.Split(splitChar2, System.StringSplitOptions.RemoveEmptyEntries));
		}

		// This registration later delivers the key cues and the Play_/Stop_ cues. LevelReset then
		// sets ShotCounter to 1.
		PostMusicEvent("Play_Music");
		LevelReset();
	}

	void Update()
	{
		if(UpdateTimer)
			ShotDuration += Time.deltaTime;
	}

	void OnLevelWasLoaded(int Level)
	{
		LevelReset();
	}

	void OnDestroy()
	{
		AkSoundEngine.PostEvent ("Stop_Music", gameObject);
	}
	
	/// <summary>
	/// Most cases return when their state is already current, so the switch is resent only on a
	/// change. Cases that only return leave the music as it is.
	/// </summary>
	public void BossBattleMusicState(SoundManager.AudioStates _currentState = SoundManager.AudioStates.NoState) {
		switch (_currentState) {

		case SoundManager.AudioStates.IntroDialog:
			return;

		case SoundManager.AudioStates.RevealBoard:
			return;

		case SoundManager.AudioStates.ObjectiveBanner:
			return;

		case SoundManager.AudioStates.BeforeFirstShot:
			return;
			
		case SoundManager.AudioStates.ShotInProgress:
			return;

		case SoundManager.AudioStates.LevelFinished:
			return;

		case SoundManager.AudioStates.PointOfLoss:
			if (CurrentMusicState == MusicStates.PointOfLoss) {
				return;
			}
			CurrentMusicState = MusicStates.PointOfLoss;
			
			break;

		case SoundManager.AudioStates.LoadingLevel:
			if ( CurrentMusicState == MusicStates.Boss_Loading_Level)
				return;

			if ( CurrentMusicState == MusicStates.Boss_Win)
				CurrentMusicState = MusicStates.LoadingLevel;

			CurrentMusicState = MusicStates.Boss_Loading_Level;
			break;
		case SoundManager.AudioStates.Lose:
			if (CurrentMusicState == MusicStates.Lose) {
				return;
			}
			CurrentMusicState = MusicStates.Lose;
			
			break;
		case SoundManager.AudioStates.Boss_Loading_Level:
			if ( CurrentMusicState == MusicStates.Boss_Loading_Level)
				return;
			
			CurrentMusicState = MusicStates.Boss_Loading_Level;
			break;

		case SoundManager.AudioStates.ReadyToShoot:

			if ( CurrentMusicState == MusicStates.PointOfLoss)
			{
				CurrentMusicState = MusicStates.Boss_Chord_2;
				break;
			}

			// Only the first shot (ShotCounter 1) sets an opening chord: Boss_Chord_1 when the
			// boss shoots, otherwise Boss_Chord_2.
			if ( ShotCounter != 1)
				return;

			if ( Managers.bossBattleManager.isBossControllingShooter )
				CurrentMusicState = MusicStates.Boss_Chord_1;
			else
				CurrentMusicState = MusicStates.Boss_Chord_2;

			break;

		case SoundManager.AudioStates.ShotComplete:

			// With no balls left, ShotReset is skipped as well, so ShotCounter keeps its value.
			if ( Managers.boardManager.ballCount == 0)
				return;

			if ( CurrentMusicState == MusicStates.Boss_Fever || CurrentMusicState == MusicStates.Boss_Evil_Ode || CurrentMusicState == MusicStates.LastPeg)
				return;

			ShotReset();

			if ( CurrentMusicState == MusicStates.PointOfLoss)
				return;

			// From Boss_Chord_11 this step lands on Boss_Evil_Ode, which the next check turns back
			// into Boss_Chord_2, so the boss chords loop from 2 to 11.
			CurrentMusicState++;

			if ( CurrentMusicState == MusicStates.Boss_Evil_Ode )
			{
				CurrentMusicState = MusicStates.Boss_Chord_2;
			}


			break;
			
		case SoundManager.AudioStates.LastPeg:
			if (CurrentMusicState == MusicStates.LastPeg) {
				return;
			}
			CurrentMusicState = MusicStates.LastPeg;
			break;

		case SoundManager.AudioStates.FeverMode:
			if (CurrentMusicState == MusicStates.Boss_Fever || CurrentMusicState == MusicStates.Boss_Evil_Ode) {
				return;
			}
			// The boss gets Boss_Evil_Ode and the player gets Boss_Fever; either one blocks
			// ShotComplete advances until another state replaces it.
			if ( Managers.bossBattleManager.isBossControllingShooter )
				CurrentMusicState = MusicStates.Boss_Evil_Ode;
			else
				CurrentMusicState = MusicStates.Boss_Fever;
			break;
			
		case SoundManager.AudioStates.Boss_Win:
			if (CurrentMusicState == MusicStates.Boss_Win) {
				return;
			}
			CurrentMusicState = MusicStates.Boss_Win;
			break;
			
		case SoundManager.AudioStates.Boss_Lose:
			if (CurrentMusicState == MusicStates.Boss_Lose) {
				return;
			}
			CurrentMusicState = MusicStates.Boss_Lose;
			break;
			
		case SoundManager.AudioStates.MetaMap:
			if (CurrentMusicState == MusicStates.MetaMap) {
				return;
			}
			CurrentMusicState = MusicStates.MetaMap;
			break;
			
			
			
		default:
			break;
			
		}

		if ( DebugText )
			Debug.LogError("AUDIO: Current Music State == " + CurrentMusicState.ToString());

		AkSoundEngine.SetSwitch("Global_Music_State", CurrentMusicState.ToString(), gameObject);
	}
	
public void UpdateMusicState(SoundManager.AudioStates _currentState)
{

		if (SharedManagers.levelManager.isLevelInSeries()) {

				BossBattleMusicState(_currentState);
				return;
		}

	// While Fever plays, every state except MetaMap or LoadingLevel returns here.
	if (CurrentMusicState == MusicStates.Fever && _currentState != SoundManager.AudioStates.MetaMap && _currentState != SoundManager.AudioStates.LoadingLevel)
		return;
	
	switch (_currentState)
	{
			
		case SoundManager.AudioStates.IntroDialog:
			return;
			
		case SoundManager.AudioStates.RevealBoard:
			return;
			
		case SoundManager.AudioStates.Lose:
			if (CurrentMusicState == MusicStates.Lose) {
				return;
			}
			
			CurrentMusicState = MusicStates.Lose;
			
			break;
			
		case SoundManager.AudioStates.FeverMode:
			if (CurrentMusicState == MusicStates.Fever) {
				return;
			}
			
			CurrentMusicState = MusicStates.Fever;
			
			break;
			
		case SoundManager.AudioStates.PointOfLoss:
			if (CurrentMusicState == MusicStates.PointOfLoss) {
				return;
			}
			
			CurrentMusicState = MusicStates.PointOfLoss;
			
			break;
			
		case SoundManager.AudioStates.AboutToLose:
			
			// Steps ShotCounter back one and reselects the chord, so at 5 it picks Chord_4. It
			// returns without SetSwitch, so the change is sent only when a later call reaches the
			// end.
			if ( CurrentMusicState == MusicStates.LastPeg || CurrentMusicState == MusicStates.LastBall)
				return;
			
			ShotCounter--;
			SelectNextChord();
			return;
			
		case SoundManager.AudioStates.ShotInProgress:
			// After a shot from the secondary cannon, resetShotCounter is false, so the timer
			// keeps counting rather than restarting. ShotReset sets the flag back to true.
			if (resetShotCounter) {
				ShotDuration = 0;
			}
			
			UpdateTimer = true;
			return;
			
		case SoundManager.AudioStates.ReadyToShoot:
			if (CurrentMusicState == MusicStates.LastPeg || CurrentMusicState == MusicStates.LastBall)
				return;
			
			// After a point of loss, the chord for the current ShotCounter is restored. Otherwise
			// only the first shot sets Chord_1, and later shots keep the chord that ShotComplete
			// chose.
			if ( CurrentMusicState == MusicStates.PointOfLoss)
				SelectNextChord();
			else if ( ShotCounter == 1)
				CurrentMusicState = MusicStates.Chord_1;
			else
				return;
			
			break;
			
		case SoundManager.AudioStates.ReadyToShootFromSecondaryCannon:
			resetShotCounter = false;
			return;
			
		case SoundManager.AudioStates.ShotComplete:
			ShotReset();
			
			if (CurrentMusicState == MusicStates.Lose || CurrentMusicState == MusicStates.PointOfLoss || CurrentMusicState == MusicStates.LastPeg) {
				return;
			}
			int ballsLeft = Managers.boardManager.ballCount;
			
			if ( ballsLeft <= 1)
			{
				if ( CurrentMusicState == MusicStates.LastBall )
					return;
				
				CurrentMusicState = MusicStates.LastBall;
			}
			else
			{
				if ( ShotDuration < MinimumShotDuration)
				{
					if ( DebugText )
						Debug.LogError("AUDIO: Shot too short, not changing chord");
					// Cancels the increment that ShotReset just made, so the next shot that is
					// long enough picks the chord this one would have picked.
					ShotCounter--;
					return;
				}
				SelectNextChord();
			}
			break;
			
		case SoundManager.AudioStates.LastPeg:
			if (CurrentMusicState == MusicStates.LastPeg) {
				return;
			}
			CurrentMusicState = MusicStates.LastPeg;
			break;
			
		case SoundManager.AudioStates.MetaMap:
			if (CurrentMusicState == MusicStates.MetaMap) {
				return;
			}
			CurrentMusicState = MusicStates.MetaMap;
			break;
			
		case SoundManager.AudioStates.LoadingLevel:
			if (CurrentMusicState == MusicStates.LoadingLevel || CurrentMusicState == MusicStates.Boss_Loading_Level) {
				return;
			}
			CurrentMusicState = MusicStates.LoadingLevel;
			break;

			
		default:
			return;
			
	}

	if ( DebugText )
			Debug.LogError("AUDIO: Current Music State == " + CurrentMusicState.ToString());
	

	AkSoundEngine.SetSwitch("Global_Music_State", CurrentMusicState.ToString(), gameObject);

}

	
	void SelectNextChord()
	{
		// ShotCounter 1 gives Chord_1 and 13 wraps back to it. At 0 or below, C# gives a negative
		// remainder, which matches no case and leaves the state unchanged.
		switch ( (ShotCounter - 1) % 12 )
		{
		case 0:
			CurrentMusicState = MusicStates.Chord_1;
			break;
		case 1:
			CurrentMusicState = MusicStates.Chord_2;
			break;
		case 2:
			CurrentMusicState = MusicStates.Chord_3;
			break;
		case 3:
			CurrentMusicState = MusicStates.Chord_4;
			break;
		case 4:
			CurrentMusicState = MusicStates.Chord_5;
			break;
		case 5:
			CurrentMusicState = MusicStates.Chord_6;
			break;
		case 6:
			CurrentMusicState = MusicStates.Chord_7;
			break;
		case 7:
			CurrentMusicState = MusicStates.Chord_8;
			break;
		case 8:
			CurrentMusicState = MusicStates.Chord_9;
			break;
		case 9:
			CurrentMusicState = MusicStates.Chord_10;
			break;
		case 10:
			CurrentMusicState = MusicStates.Chord_11;
			break;
		case 11:
			CurrentMusicState = MusicStates.Chord_12;
			break;
		}

	}
	
	
	
	
	/// <summary>
	/// Here -1 means not set yet; GetPegHitMidiNote tests pegNote and firstNote against it.
	/// </summary>
	private int pegNote = -1;
	private int RedPegsLeft = -1;
	private int ShotCounter = -1;
	private int firstNote = -1;
	
	private List<string[]> _scales = new List<string[]>();
	private List<int> currentScale = new List<int>();
	private string[] MidiLookupTable = new string[128];
	

	private bool resetShotCounter = true;

	
	/// <summary>
	/// Parses a cue of the form Note-Scale-lowNote-highNote and maps flats to sharps, because the
	/// table holds only sharps. Starting from the note's pitch class, it repeats the scale's steps
	/// and keeps each value up to highNote; lowNote becomes firstNote. Example: D-Major-50-93 with
	/// steps 2 2 1 2 2 2 1 gives 2, 4, 6, 7, 9, 11, 13, 14 and so on up to 93, and the pegs start
	/// at 50.
	/// </summary>
	void GenerateKey(string Key)
	{
		//Note-Scale-lowNote-highNote
		currentScale.Clear();
		int[] scale = null;
		
		string[] keyMessage = Key.Split(new char[]{'-'}, System.StringSplitOptions.RemoveEmptyEntries);
		
		if ( keyMessage.Length != 4 )
		{
			Debug.LogError("AUDIO: Incorrect Marker Message Formatting: " + Key);
			return;
		}
		
		string note = keyMessage[0];
		string scaleName = keyMessage[1];
		firstNote = int.Parse(keyMessage[2]);
		int lastNote = int.Parse(keyMessage[3]);
		
		//Convert note 
		if ( note.Contains("b") )
		{
			switch(note)
			{
			case "Db":
				note = "C#";
				break;
			case "Eb":
				note = "D#";
				break;
			case "Fb":
				note = "E";
				break;
			case "Gb":
				note = "F#";
				break;
			case "Ab":
				note = "G#";
				break;
			case "Bb":
				note = "A#";
				break;
			case "Cb":
				note = "B";
				break;
			}
		}
		
		//Find the scale
		int scaleCount = 1;
		
		char[] splitChar = {' '};
		foreach (string[] s in _scales) 
		{
			if ( scaleName.Equals(s[0]) )
			{
				string[] sc = s[1].Split(splitChar, System.StringSplitOptions.RemoveEmptyEntries);
				scale = new int[sc.Length];
				for ( int i = 0; i < sc.Length; ++i)
					scale[i] = int.Parse(sc[i]);
				break;
			}
			else if (scaleCount >= Scales.Count)
			{
				Debug.LogError("AUDIO: Scale Not Found: " + scaleName);
				return;
			}
			scaleCount++;
		}
		
		//Find note
		int noteCount = 0;
		// The index found is the pitch class, from 0 for C to 11 for B, and the search gives up
		// past index 12.
		while(note != MidiLookupTable[noteCount])
		{
			noteCount++;
			if ( noteCount > 12)
			{
				Debug.LogError("AUDIO: Key Not Found: " + note);
				return;
			}
		}
		
		//Add Notes to CurrentScale
		currentScale.Add(noteCount);
		// The break leaves only the inner pass; the outer loop keeps adding steps without storing
		// them until the value reaches 128.
		while(noteCount < 128)
		{
			for (int i = 0; i < scale.Length; i++) 
			{
				noteCount += scale[i];
				
				if ( noteCount > lastNote )
					break;
				
				currentScale.Add(noteCount);
			}
			
		}
		
	}
	
	/// <summary>
	/// Returns the next entry when currentNote is in the scale, otherwise the first entry not below
	/// it; the top note repeats. Example: with 50, 52, 54, input 51 gives 52 and input 54 gives 54.
	/// </summary>
	int FindNextMidiNoteInScale(int currentNote)
	{
		if ( currentScale[currentScale.Count-1] == currentNote)
			return currentNote;
		
		int newNote = System.Array.IndexOf(currentScale.ToArray(), currentNote);
		
		if ( newNote != -1)
			newNote += 1;
		else
		{
			newNote = 0;
			while(newNote < currentScale.Count - 1 && currentScale[newNote] < currentNote) newNote++;
		}
		
		return currentScale[newNote];
	}
	
	public int GetPegHitMidiNote()
	{
		
		// With no key cue yet, a default key is built, which needs a Scales entry named Major.
		if ( firstNote == -1)
			GenerateKey("D-Major-50-93");
		
		// The first hit after ShotReset plays firstNote, and each later hit climbs one scale step.
		if ( pegNote == -1)
			pegNote = firstNote;
		else
			pegNote = FindNextMidiNoteInScale(pegNote);
		
		return pegNote;
	}
	
	public string GetNoteFromMidi(int note)
	{
		return MidiLookupTable[note];
	}
	
	
	/* Wwise */
	
	public void PostMusicEvent(string EventName)
	{
		if ( string.IsNullOrEmpty(EventName) )
			return;
		
		// Music user cues come back to MusicCallback, with this object as the cookie.
		AkSoundEngine.PostEvent(EventName, gameObject, (uint)AkCallbackType.AK_MusicSyncUser, MusicCallback, this);
	}
	
	void MusicCallback(object in_cookie, AkCallbackType in_type, object in_callbackInfo)
	{
		AkCallbackManager.AkMusicSyncCallbackInfo MusicCallbackInfo = in_callbackInfo as AkCallbackManager.AkMusicSyncCallbackInfo;
		
		string CueString = MusicCallbackInfo.pszUserCueName;
		
		if ( DebugText )
			Debug.LogError("AUDIO: New User Cue String: " + CueString);
		
		if ( string.IsNullOrEmpty(CueString) )
			return;
		
		// Posting a Play_ or Stop_ cue registers this callback again. Any other text is treated as
		// a key for GenerateKey.
		if ( CueString.StartsWith("Play_") || CueString.StartsWith("Stop_") )
			PostMusicEvent(CueString);
		else
			GenerateKey(CueString);
	}
	
	
	/// <summary>
	/// Stops the shot timer, lets the next ShotInProgress restart it, and restarts peg notes at
	/// firstNote. During LastPeg or LastBall, ShotCounter holds still.
	/// </summary>
	void ShotReset()
	{
		UpdateTimer = false;
		resetShotCounter = true;
		pegNote = -1;
		
		if ( CurrentMusicState == MusicStates.LastPeg || CurrentMusicState == MusicStates.LastBall ) 
		{
			return;
		}
		ShotCounter++;
	}
	
	void LevelReset()
	{
		ShotReset();
		// Overrides the increment from ShotReset, so each level starts at Chord_1.
		ShotCounter = 1;
	}
}
