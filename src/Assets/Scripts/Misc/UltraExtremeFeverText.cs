using UnityEngine;

/// <summary>The "Ultra Extreme Fever" banner: hidden until that fever mode starts, then shown for a while.</summary>
public class UltraExtremeFeverText : MonoBehaviour
{
	public float displayTime = 2.0f;

	void Start()
	{
		gameObject.SetActive(false);
	}

	public void Activate(FeverManager.Mode mode)
	{
		if (mode != FeverManager.Mode.UltraExtreme)
		{
			return;
		}

		gameObject.SetActive(true);
		this.InvokeAsync(displayTime, () => gameObject.SetActive(false));
	}
}
