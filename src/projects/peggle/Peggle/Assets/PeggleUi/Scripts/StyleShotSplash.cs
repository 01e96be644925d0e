/*
 * Popup that shows a style shot's localized name and points. Each instance adds itself to the
 * static activeSplashes on Start and removes itself on OnDestroy, so the list holds the splashes
 * currently alive. SetText fills both text meshes from localized templates. FadeOut fades the
 * sprites and text and can optionally slide the popup down and then destroy it. DelayedFadeOut
 * runs FadeOut after a delay.
 */
using UnityEngine;
using System.Collections.Generic;

public class StyleShotSplash : MonoBehaviour
{
    private const string ShotNameLocalizationKey = "FeedbackStyleShotName";
    private const string ScoreLocalizationKey = "FeedbackStyleShotPoints";
    /// <summary>
    /// Shared by all instances; it only tracks live splashes if every entry is removed through
    /// OnDestroy.
    /// </summary>
    public static List<StyleShotSplash> activeSplashes = new List<StyleShotSplash>();

    public tk2dSprite image;
    public tk2dSprite glow;
    public tk2dTextMesh nameText;
    public tk2dTextMesh points;

    /// <summary>
    /// These two flags are separate, so a fade already in progress doesn't stop a later call from
    /// starting the slide-and-destroy.
    /// </summary>
    private bool _isFading;
    private bool _isTweening;

    void Start()
    {
        activeSplashes.Add(this);
    }

    void OnDestroy()
    {
        activeSplashes.Remove(this);
    }

    public void SetText(string styleShotName , int score)
    {
        LocalizationManager locMgr = SharedManagers.localizationManager;

        // The same dictionary is reused, so the second lookup sees both {SHOT_NAME} and {SCORE}.
        Dictionary<string, string> tokenDictionary = new Dictionary<string, string>(2);
        tokenDictionary["{SHOT_NAME}"] = styleShotName;

        nameText.text = locMgr.GetLocalizedString(ShotNameLocalizationKey, tokenDictionary);
        nameText.Commit();


        if (Managers.bossBattleManager.isBossBattleActive)
        {
            // In a boss battle the displayed score is halved and rounded down; for example, 25
            // becomes 12. Only the text changes, not the score passed in.
            score = Mathf.FloorToInt(score * 0.5f);
        }

        tokenDictionary["{SCORE}"] = ScoreUIController.FormatScoreString(score);

        points.text = locMgr.GetLocalizedString(ScoreLocalizationKey, tokenDictionary);
        points.Commit();
    }
    
    public void DelayedFadeOut(float delay, float duration, bool useTween, float downTweenDistance)
    {
        this.InvokeAsync(delay, () =>
        {
            this.FadeOut(duration, useTween, downTweenDistance);
        });
    }

    /// <summary>
    /// Without useTween the object only fades and is never destroyed here; the destroy is scheduled
    /// only on the tween path.
    /// </summary>
    public void FadeOut(float duration, bool useTween = false, float downTweenDistance = 4)
    {
        // Only start the sprite and text effects if they aren't already in progress      
        if (!_isFading)
        {
            _isFading = true;

            EffectManager effects = Managers.effectManager;
            EffectManager.FadeSprite(image, duration, false);
            EffectManager.FadeSprite(glow, duration, false);
            effects.FadeTextMesh(nameText, duration);
            effects.FadeTextMesh(points, duration);
        }

        if (useTween && !_isTweening)
        {
            _isTweening = true;

            iTween.MoveTo(this.gameObject, transform.position + Vector3.down * downTweenDistance, duration);

            // Add this when we're done with the tween to destroy the object
            this.InvokeAsync(duration, () =>
            {
                Destroy(this.gameObject);
            });
        }
    }
}
