/*
 * Hands out pooled floating-text labels: the object is taken from the pool at the position,
 * activated with its text and returned for further tween setup.
 */
using UnityEngine;
using System.Collections;

public class GameTextManager : MonoBehaviour
{
	public GameTextController ActivateGameText(string text, Vector3 position, float displayTime, ObjectPoolManager.PoolType textType)
	{
		GameObject gameTextObject = Managers.objectPoolManager.GetObject(textType, position, Quaternion.identity);
		GameTextController gameTextController = gameTextObject.GetComponent<GameTextController>();
		gameTextController.Activate(text, position, displayTime, textType);
		return gameTextController;
	}
	
	public GameTextController ActivateGameTextAsync(float delay, string text, Vector3 position, float displayTime, ObjectPoolManager.PoolType textType)
	{
		GameTextController gameText = ActivateGameText(text, position, displayTime, textType);
		StartCoroutine(ActivateGameTextAsyncCoroutine(gameText, delay));
		return gameText;
	}
	
	private IEnumerator ActivateGameTextAsyncCoroutine(GameTextController gameText, float delay)
	{
		// The label is activated and then hidden here. Unity runs no Update on an inactive object,
		// so the display countdown starts only after the delay.
		gameText.gameObject.SetActive(false);
		yield return new WaitForSeconds(delay);
		gameText.gameObject.SetActive(true);
	}
}
