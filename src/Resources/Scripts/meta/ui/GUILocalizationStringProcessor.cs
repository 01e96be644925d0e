/*
 * Replaces the text of each listed label, treated as a key, with its localized string once at
 * start-up, and throws on a null entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUILocalizationStringProcessor : MonoBehaviour
{
	public List<UILabel> uiLabels;

	void Start()
	{
		LocalizationManager localizationManager = SharedManagers.localizationManager;
		
		for (int i = 0, count = uiLabels.Count; i < count; i++)
		{
			UILabel currLabel = uiLabels[i];
			
			if (currLabel == null)
			{
				throw new ArgumentException("UILabel for localization set to null in Localization String Processor.");
			}
			
			string text = currLabel.text;
			
			currLabel.text = localizationManager.GetLocalizedString(text);
		}
	}
}
