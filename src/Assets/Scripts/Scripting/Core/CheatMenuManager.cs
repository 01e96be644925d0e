/*
 * Declares the prefabs, runtime object references, showing flag, original camera X and map button
 * position used by a cheat menu.
 */
using MiniJSON;
using UnityEngine;

public class CheatMenuManager : MonoBehaviour
{
	public GameObject cheatButtonPrefab;

	public GameObject cheatRootPrefab;

	public GameObject showCheatsPrefab;

	private GameObject _showCheatsButton;

	private GameObject _cheatRoot;

	private GameObject _cheatButtonContainer;

	private UILabel _consoleTextField;

	private bool _showing;

	private float _cameraOriginalX;

	public float mapButtonX;

	public float mapButtonY;
}
