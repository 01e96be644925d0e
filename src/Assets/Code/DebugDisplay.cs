/*
 * Every refreshDelay seconds, starting after 0.1 s, shows or hides its GameObject to match the
 * "Show debug display" preference. While shown, it writes each StatusText subscriber's line plus
 * the heap size into its text mesh.
 */
using UnityEngine;


public class DebugDisplay : MonoBehaviour
{
	public delegate string TextEvent();
	public event TextEvent StatusText;

	const float bytesToMB = 9.536743E-07f;

	public float refreshDelay = 1.0f;

	void Awake ()
	{
		// refreshDelay is read only here, so changing it later has no effect on the repeat rate.
		InvokeRepeating("VisibilityUpdate", 0.1f, refreshDelay);
	}

	void VisibilityUpdate()
	{
		if(Preferences.Should("Show debug display") && !gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		else if(gameObject.activeSelf && !Preferences.Should("Show debug display"))
		{
			gameObject.SetActive(false);
		}

		if(gameObject.activeSelf)
		{
			RefreshDebugText();
		}
	}

	public void SetText(string newText)
	{
		tk2dTextMesh text = GetComponent<tk2dTextMesh>();
		text.text = newText;
		text.Commit();
	}

	void RefreshDebugText()
	{
		string debugText = string.Empty;

		if (StatusText != null)
		{
			// Each delegate is invoked separately because invoking the event directly would return
			// only the last subscriber's string.
			foreach(TextEvent eventDelegate in StatusText.GetInvocationList())
			{
				debugText += (string)eventDelegate.DynamicInvoke() + "\n";
			}
		}
		debugText += GetMemoryUsage();
		SetText(debugText);
	}

	string GetMemoryUsage()
	{
		float mem = (float)Profiler.usedHeapSize * bytesToMB;
		string memStr = "Heap Size: " + mem + "MB\n";
		return memStr;
	}
}
