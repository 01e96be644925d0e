/*
 * At Start, creates one menu button from a prefab and subscribes to its press. Each press toggles
 * the menu: a non-null _background means it is open. CreateMenu passes posY by reference through
 * three builders, each placing its buttons and stepping downward: level select, one toggle per
 * preference, then delete save data. There is an extra 0.5 gap between groups. DestroyMenu
 * destroys the background and every button, then moves the menu button aside.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugMenuManager : MonoBehaviour
{
	public GameObject buttonPrefab;
	public Vector3 buttonPosition;
	public Vector3 buttonScale;
	public GameObject backgroundPrefab;

	private GameObject _debugButton;
	private GameObject _background;
	private List<GameObject> _buttons;

	private void Start()
	{
		// Click the debug button once to get the debug menu,
		// and then click again to destroy it.
		_debugButton = (GameObject) Instantiate(buttonPrefab);
		_debugButton.transform.position = buttonPosition;
		_debugButton.transform.localScale = buttonScale;
		SetMenuButtonText("Menu");
		tk2dUIItem buttonUIItem = _debugButton.GetComponentInChildren<tk2dUIItem>();
		buttonUIItem.OnDown += OnDebugButtonDown;
	}

	public void OnDebugButtonDown()
	{
		// Unity's overloaded bool also treats a destroyed background as false, and DestroyMenu
		// nulls it as well.
		if (_background)
			DestroyMenu();
		else
			CreateMenu();
	}

	private void CreateMenu()
	{
		_background = (GameObject) Instantiate(backgroundPrefab);
		_buttons = new List<GameObject>();
		
		// The gap is negative so buttons stack downward. Example: a collider height of 1 and a y
		// scale of 2 give -2.5. Level select sits at 6, and the toggles start at 3.0 (6 - 2.5 -
		// 0.5).
		float buttonGap = _debugButton.GetComponent<BoxCollider>().size.y * buttonScale.y;
		buttonGap *= -1.25f;
		
		Vector3 firstButtonPos = new Vector3(0f, 8, buttonPosition.z);
		// While the menu is open, the menu button sits at (0, 8). DestroyMenu moves it to (100, 2,
		// 0), not back to buttonPosition.
		_debugButton.transform.position = firstButtonPos;
		
		float posY = firstButtonPos.y - 2;
		
		CreateLevelSelectButton(buttonGap, ref posY);
		posY -= 0.5f;
		CreateToggleButtons(buttonGap, ref posY);
		posY -= 0.5f;
		CreateClearDataButton(buttonGap, ref posY);

		SetMenuButtonText("Back");
		
		tk2dTextMesh _backgroundVersion = _background.GetComponentInChildren<tk2dTextMesh>();
		if (_backgroundVersion != null)
		{
			_backgroundVersion.text = SharedManagers.appInfoManager.GetBundleVersion();
			_backgroundVersion.Commit();
		}
	}

	private void CreateLevelSelectButton(float buttonGap, ref float posY)
	{
		GameObject button = (GameObject)Instantiate(buttonPrefab);
		button.transform.localScale = buttonScale;
		button.transform.position = new Vector3(0, posY, buttonPosition.z);
		posY += buttonGap;
		
		tk2dTextMesh buttonText = button.GetComponentInChildren<tk2dTextMesh>();
		buttonText.maxChars = 15;
		buttonText.text = "Select Level";
		buttonText.Commit();
		
		tk2dUIItem buttonItem = button.GetComponentInChildren<tk2dUIItem>();
		buttonItem.OnDown += () =>
		{
			MetaMapManager.LoadMetaMap(null, null, false);
		};

		_buttons.Add(button);
	}
	
	private static void SetButtonTextForPreference(GameObject button, string key, bool value)
	{
		tk2dTextMesh buttonText = button.GetComponentInChildren<tk2dTextMesh>();
		// For example, key "Sound" with true gives "Sound [x]". maxChars is set to the text length
		// so the label is never truncated.
		string text = key + " [" + (value ? "x" : " ") + "]";
		buttonText.maxChars = text.Length;
		buttonText.text = text;
		buttonText.Commit();
	}

	private void CreateToggleButtons(float buttonGap, ref float posY)
	{
		Dictionary<string, bool> pref = Preferences.GetPreferences();
		
		foreach (KeyValuePair<string, bool> kVP in pref)
		{
			string key = kVP.Key;
			if (key == "Auto-complete transactions")
			{
				// Skipped entirely, so no button is created and posY does not advance for it.
				continue; // Don't want to touch this one
			}

			bool value = kVP.Value;
		
			GameObject button = (GameObject) Instantiate(buttonPrefab);
			button.transform.localScale = buttonScale;
			button.transform.position = new Vector3(0, posY, buttonPosition.z);
			posY += buttonGap;

			SetButtonTextForPreference(button, key, value);
			
			// Then, make the toggle
			tk2dUIItem buttonItem = button.GetComponentInChildren<tk2dUIItem>();
			// key, value and button are declared inside the loop, so each closure keeps its own
			// preference. After toggling, the stored value is re-read rather than inverted
			// locally.
			buttonItem.OnDown += () =>
			{
				Preferences.Toggle(key);
				value = Preferences.GetPreference(key);
				SetButtonTextForPreference(button, key, value);
			};

			_buttons.Add(button);
		}
	}

	private void CreateClearDataButton(float buttonGap, ref float posY)
	{
		GameObject button = (GameObject) Instantiate(buttonPrefab);
		button.transform.localScale = buttonScale;
		button.transform.position = new Vector3(0, posY, buttonPosition.z);
		posY += buttonGap;
		
		tk2dTextMesh buttonText = button.GetComponentInChildren<tk2dTextMesh>();
		buttonText.maxChars = 16;
		buttonText.text = "Delete save data";
		buttonText.Commit();
		
		tk2dUIItem buttonItem = button.GetComponentInChildren<tk2dUIItem>();
		buttonItem.OnDown += DeleteSaveData;

		_buttons.Add(button);
	}

	private void DeleteSaveData()
    {
        PersistedDataManager.instance.DeleteData();
        PDebug.Log("Debug - Save data deleted");
    }
	
	private void DestroyMenu()
	{
		Destroy(_background);
		_background = null;
		foreach (GameObject button in _buttons)
		{
			Destroy(button);
		}
		_buttons = null;
		// _buttons stays null until the next CreateMenu builds a fresh list.
		_debugButton.transform.position = new Vector3(100f, 2f, 0f);
		SetMenuButtonText("Menu");
	}

	private void SetMenuButtonText(string text)
	{
		tk2dTextMesh buttonText = _debugButton.GetComponentInChildren<tk2dTextMesh>();
		buttonText.text = text;
		buttonText.Commit();
	}
}
