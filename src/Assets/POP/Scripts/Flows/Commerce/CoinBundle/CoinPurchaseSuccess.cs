/*
 * Shows the purchase success dialog and sends a staggered burst of coin effects from the bought
 * bundle's icon to the balance icon. Setup fills the message, copies the icon sprite, stores the
 * target and balance callback, then schedules the effects; each effect is spawned under this
 * dialog and tweened to the target. The first finished effect hands the total effect span to the
 * balance callback once, and Continue runs the optional callback and destroys the dialog.
 */
using UnityEngine;
using System;

public class CoinPurchaseSuccess : MonoBehaviour
{
    public const string DescStringKey = "CurrencyTransactionSuccessBody";
 
    public float coinEffectDuration = 0.5f;
    public float coinEffectStartDelay = 0.5f;
    public float coinEffectSpacing = 0.4f;

    public UILabel coinLabel;
    public int coinEffectRenderQueue = 4000;

    public Action callback;

    public UISprite coinSprite;
  
    public GameObject coinEffectPrefab;
    
    public int numCoinsPerEffect = 10;

    public int maxEffects = 10;

    public delegate void UpdateCoinBalanceCallback(float duration);

    float _textEffectDuration;
    
    Vector3 _effectTargetPosition;
    
    UpdateCoinBalanceCallback _updateCoinBalanceCallback;

    public void Setup(long coin, UISprite refCoinSprite, Vector3 targetPosition, UpdateCoinBalanceCallback callback)
    {
        string message = SharedManagers.localizationManager.GetLocalizedString(DescStringKey);
        coinLabel.text = string.Format(message, coin);

        if (coinSprite != null && refCoinSprite != null)
        {
            coinSprite.spriteName = refCoinSprite.spriteName;
            coinSprite.atlas = refCoinSprite.atlas;
        }

        _effectTargetPosition = targetPosition;
        _updateCoinBalanceCallback = callback;
        PlayCoinEffect((int) coin);
    }

    private void PlayCoinEffect(int numCoins)
    {
        // Example: 250 coins at 10 per effect gives 25, capped at maxEffects 10, so
        // _textEffectDuration is 10 * 0.4 = 4 seconds; with fewer coins than numCoinsPerEffect no
        // effect plays and the balance callback is never called.
        int effectsToPlay = Mathf.Min(maxEffects, numCoins / numCoinsPerEffect);
        _textEffectDuration = effectsToPlay * coinEffectSpacing;

        for (int i = 0; i < effectsToPlay; ++i)
        {
            this.InvokeAsync(coinEffectStartDelay + i*coinEffectSpacing, PlayCoinEffectHelper);
        }
    }
    private void PlayCoinEffectHelper()
    {
        Transform containerTransform = gameObject.transform;
 
         Vector3[] corners = coinSprite.worldCorners;
         Vector2 effectStartPosition = coinSprite.gameObject.transform.position;
         // Centres the start point on the coin sprite from its world corners: x midway between
         // bottom-left and top-right, y midway between bottom-left and top-left.
         effectStartPosition.x = (corners[0].x + corners[2].x) * 0.5f;
         effectStartPosition.y = (corners[0].y + corners[1].y) * 0.5f;
         
         GameObject coinEffectRoot = EffectManager.PlayMetaMapParticleEffect(coinEffectPrefab, effectStartPosition, OnCoinEffectComplete, containerTransform, this, null, coinEffectDuration);
         
         Renderer[] rendererList = coinEffectRoot.GetComponentsInChildren<Renderer>();
         int count = rendererList.Length;
         for (int i = 0; i < count; ++i)
         {
             rendererList[i].material.renderQueue = coinEffectRenderQueue;
         }
         
         iTween.MoveTo(coinEffectRoot, _effectTargetPosition, coinEffectDuration);

    }

    private void OnCoinEffectComplete()
    {
        // Every effect reports completion here, but only the first forwards to the balance
        // callback; clearing it makes later completions do nothing.
        if (_updateCoinBalanceCallback != null)
        {
            _updateCoinBalanceCallback(_textEffectDuration);
            _updateCoinBalanceCallback = null;
        }
    }

    public void OnContinueButtonClicked()
    {
        if (callback != null)
        {
            callback();
        }
        Destroy(gameObject);
    }
}
