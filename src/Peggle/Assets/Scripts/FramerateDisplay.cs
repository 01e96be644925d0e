/*
 * Shows the averaged framerate as a coloured number anchored to the top-left of the screen. The
 * display stays hidden until a board starts, then follows the "Show framerate" preference. Colours
 * come from the first threshold that the current framerate reaches.
 */
using UnityEngine;

public class FramerateDisplay : MonoBehaviour
{
	public FramerateDisplayThreshold[] thresholds;
	public tk2dTextMesh text;
	private bool _enabled;
	private tk2dSprite _sprite;
	private Vector3 _colliderSize = Vector3.zero;
	
	private void Start()
	{
		// Hiding the object here also stops Update until UpdateDisplay shows it again.
		gameObject.SetActive(false);
		
		Managers.boardManager.OnBoardStart += OnBoardStart;
	}
	
	private void OnBoardStart()
	{
		_enabled = Preferences.GetPreference("Show framerate");
		_sprite = GetComponent<tk2dSprite>();
		_colliderSize = ((BoxCollider)collider).size;
		
		Preferences.OnPreferenceSet += OnPreferenceSet;
		
		UpdateDisplay();
		UpdateCallback();
	}
	
	private void OnPreferenceSet(string key, bool value)
	{
		if (key == "Show framerate")
		{
			bool previousValue = _enabled;
			_enabled = value;
			// Acting only on a real change keeps the += and -= in UpdateCallback balanced.
			if (_enabled != previousValue)
			{
				UpdateDisplay();
				UpdateCallback();
			}
		}
	}
	
	private void UpdateCallback()
	{
		if (_enabled)
		{
			Managers.framerateManager.OnAverageFramerateUpdated += UpdateDisplay;
		}
		else
		{
			Managers.framerateManager.OnAverageFramerateUpdated -= UpdateDisplay;
		}
	}
	
	private void UpdateDisplay()
	{
		if(_enabled)
		{
			gameObject.SetActive(true);
				
			// Iterate through thresholds and find which one applies to the current framerate
			float framerate = Managers.framerateManager.averageFramerate;
			int numberThresholds = thresholds.Length;
			// Thresholds are checked in array order and the first match wins, so they should run
			// from highest to lowest minFramerate. With 50, 30 and 0, a framerate of 42 takes the
			// 30 entry. If nothing matches, the last colour and text stay as they were.
			for(int i = 0; i < numberThresholds; ++i)
			{
				FramerateDisplayThreshold framerateThreshold = thresholds[i];
				if (framerate >= framerateThreshold.minFramerate)
				{
					// Update visuals
					_sprite.color = framerateThreshold.color;
					
					// Update text
					text.text = ((int)framerate).ToString();
					text.color = framerateThreshold.color;
					text.Commit();
					break;
				}
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	// Update is called once per frame
	private void Update()
	{
		// Always keep display in top left of the screen
		Camera camera = Camera.main;
		Vector3 cameraPosition = camera.transform.position;
		float orthographicSize = camera.orthographicSize;
		Vector3 position = transform.position;
		float existingZ = position.z;
		// The left edge of an orthographic view is camera x minus size times aspect. With size 5,
		// aspect 1.5, camera x 0 and a collider width of 1, x becomes 1 - 7.5 = -6.5.
		position.x = _colliderSize.x - (orthographicSize * camera.aspect) + cameraPosition.x;
		position.y = orthographicSize - _colliderSize.y + cameraPosition.y;
		position.z = existingZ;
		transform.position = position;
	}
}
