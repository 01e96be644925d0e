/*
 * Destroys its object when the board state changes to ShotComplete.
 */
using UnityEngine;

public class DestroyObjectAtShotComplete : MonoBehaviour
{
	private void Start()
	{
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
	}

	private void OnBoardStateChanged(BoardManager.State currentState)
	{
		if(currentState == BoardManager.State.ShotComplete)
		{
			Destroy(gameObject);
		}
	}

	private void OnDestroy()
	{
		// Unsubscribing keeps the board manager from calling back into a destroyed object.
		Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
	}
}
