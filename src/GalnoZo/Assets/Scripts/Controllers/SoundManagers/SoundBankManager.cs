/*
 * Loads the editor-listed global Wwise sound banks on Awake and keeps this object alive across
 * scene loads. Banks loaded later through loadSoundBanks can be queued with CueUnloadSoundBanks;
 * ClearLevelSpecificSoundBanks unloads and forgets every queued array, and quitting unloads both
 * groups.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundBankManager : MonoBehaviour {
	
		//where retrieved bankID
	private uint[] globalBankIDs;	
	
	//**This is the only thing that should be assigned via the editor**//
	public List<string> globalSoundBanks = new List<string>();
	//**//
	
	private List<uint[]> banksToUnloadOnLevelComplete = new List<uint[]>();
	
	void Awake()
	{
		DontDestroyOnLoad (this);
	
		globalBankIDs = loadSoundBanks(globalSoundBanks);
	}
	
	void OnApplicationQuit()
	{
		unloadSoundBanks(globalBankIDs);
		
		ClearLevelSpecificSoundBanks();
	}
	
	public void ClearLevelSpecificSoundBanks()
	{
		for(int i = 0; i < banksToUnloadOnLevelComplete.Count; i++)
		{
			unloadSoundBanks(banksToUnloadOnLevelComplete[i]);
		}
		banksToUnloadOnLevelComplete.Clear();
	}
	
	void onDestroy()
	{
	}
	
	public uint[] loadSoundBanks(List<string> soundBanks)
	{
		// LoadBank writes each ID through its out parameter, so the returned array matches the
		// input names index for index.
		uint[] unloadedBankIDs = new uint[soundBanks.Count];
		for(int i = 0; i < soundBanks.Count; i++)
		{
			AkSoundEngine.LoadBank(soundBanks[i], AkSoundEngine.AK_DEFAULT_POOL_ID, out unloadedBankIDs[i]);
		}
		return unloadedBankIDs;
	}
	
	private void unloadSoundBanks(uint[] m_BankIDs)
	{
		foreach( uint unloadedBank in m_BankIDs)
		{
			// A zero ID ends the whole loop, so any IDs after it in the same array stay loaded.
			if(unloadedBank == 0)
			{
				return;
			}
			else
			{
				System.IntPtr in_pIndMemPtr = System.IntPtr.Zero;
				AkSoundEngine.UnloadBank(unloadedBank, in_pIndMemPtr);
			}
		}
	}
	
	public void CueUnloadSoundBanks(uint[] m_BankIDs)
	{
		banksToUnloadOnLevelComplete.Add(m_BankIDs);
	}
}
