using UnityEngine;

/// <summary>
/// Options button in the HUD
/// </summary>
public class OptionsButton : MonoBehaviour
{
    void Start()
    {
        // This needs a tk2dUIItem on the same GameObject.
        tk2dUIItem btn = GetComponent<tk2dUIItem>();
        btn.OnClick += OnClick;
    }

    private void OnClick()
    {
        PDebug.Log("Options button click");
    }
}
