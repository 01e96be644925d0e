/*
 * On wake, loads the level named by levelToActivate, applies a 0.1 time step modifier to physics,
 * and shows a localized loading caption with the level name for ten seconds.
 */
using UnityEngine;

public class SelectLevelWhenActive : MonoBehaviour
{
	public string levelToActivate;
	
	public void Awake()
	{
			SharedManagers.levelManager.LoadLevel(levelToActivate, false);
			Managers.physLibManager.ApplyTimeStepModifier(0.1f);
			Managers.gameTextManager.ActivateGameText(SharedManagers.localizationManager.GetLocalizedString("LoadingLevelIDl")+" "+levelToActivate, Vector3.zero, 10.0f, ObjectPoolManager.PoolType.GameText_YourTurn);
	}
}
