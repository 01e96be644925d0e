/*
 * Loads the sound banks listed on this prefab through the scene's SoundBankManager at Start, then
 * hands the returned bank IDs back to it to be cued for unloading.
 */
using System.Collections.Generic;
using UnityEngine;

public class Audio_PrefabSpecificSoundBanks : MonoBehaviour
{
	public List<string> SoundBanks = new List<string>();
	
	SoundBankManager soundBankManager;

	uint[] m_BankIDs;
	
	void Start()
	{
		soundBankManager = GameObject.FindGameObjectWithTag("SoundEngine").GetComponent<SoundBankManager>();
		
		if(soundBankManager == null)
				return;
	
		m_BankIDs = soundBankManager.loadSoundBanks(SoundBanks);
		
		soundBankManager.CueUnloadSoundBanks(m_BankIDs);
	}	
}
