/*
 * Runs in edit mode as well as play mode, keeps a masking flag, a level-objects reference and an
 * object list, and takes no action when destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SelectionMasking : MonoBehaviour
{
	private bool _applyMasking  = false;
	private GameObject _levelObjects;
	private List<UnityEngine.Object> _validObjects = new List<UnityEngine.Object>();

	private void OnDestroy()
	{
	}
}
