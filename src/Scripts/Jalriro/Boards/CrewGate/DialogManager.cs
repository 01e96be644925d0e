/*
 * Static dialog helpers: spawning a prefab instance that NGUI brings to the front, and finding
 * where new content should draw relative to given background widgets.
 */
using UnityEngine;

public class DialogManager : MonoBehaviour
{
	public static GameObject SpawnDialog(GameObject prefab, bool bringForward = true)
	{
		GameObject instance = (GameObject)GameObject.Instantiate(prefab);

		if (bringForward)
		{
			NGUITools.BringForward(instance);
		}

		return instance;
	}

	/// <summary>
	/// Returns one past the highest draw-call index used by any of the widgets, or -1 if none
	/// match; e.g. three draw calls with one widget on index 1 gives 2.
	/// </summary>
	public static int GetDrawOrder(UIPanel panel, params UIWidget[] backgroundWidgets)
	{
		int drawCallCount = panel.drawCalls.size;
		int index = -1;
		int backgroundWidgetLength = backgroundWidgets.Length;

		for (int i = 0; i < drawCallCount; i++)
		{
			UIDrawCall panelDrawCall = panel.drawCalls[i];

			for (int j = 0; j < backgroundWidgetLength; j++)
			{
				UIWidget regionWidget = backgroundWidgets[j];

				if (regionWidget.drawCall == panelDrawCall)
				{
					index = Mathf.Max(index, i);
					break;
				}
			}
		}

		return index < 0 ? index : index + 1;
	}
}
