/*
 * Serializable settings that mark a stage remix level and hold its spin dialog prefabs.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class StageRemixParameters 
{
	public bool isStageRemixLevel;

	public GameObject stageRemixSpinDialogPrefab;
	public GameObject altStageRemixSpinDialogPrefab;
}
