/*
 * Spawns, moves and times visual effects, and runs batch explosions on the board. Particle effects
 * come either from a fresh prefab instance or from the object pool, and both go through one shared
 * routine that places the effect and schedules its end. Sprite, scale and text-mesh tweens each
 * build a TweenHelper whose update callback writes the tweened value back to the target.
 * Completion callbacks and destruction are scheduled with InvokeAsync, separately from the tweens
 * and particle playback. The explosion coroutines hold the board's shotCompleteLock from before
 * their optional delay until every object has been processed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EffectManager : MonoBehaviour
{
	/// <summary>
	/// World position that feedback images move toward when DisplayFeedbackImage is asked to move
	/// them.
	/// </summary>
	public Vector3 feedbackImageLocation;
	
    public GameObject DoParticleWipe(GameObject wipePrefab, List<Vector3> positionList, float duration)
    {
        GameObject rainbowWipe = (GameObject)Instantiate(wipePrefab, positionList[0], Quaternion.identity);
        rainbowWipe.particleSystem.enableEmission = true;
        rainbowWipe.SetActive(true);
		
		// Caps each step at one frame's worth of time at the target frame rate, so a long frame
		// does not make the wipe jump ahead. At 60 fps the cap is about 0.0167, so a 0.1 second
		// hitch advances the wipe by only 0.0167 seconds.
		float perFrameDelta = 1.0f / Application.targetFrameRate;
		float timeSinceStart = 0.0f;
		
        this.InvokeWhileConditionIsTrue(() => 
		{ 
			timeSinceStart += Math.Min(perFrameDelta, Time.deltaTime);
        	// t is the fraction of the wipe that has elapsed, and ListLerp uses it to pick a point
        	// along the whole list of positions.
        	float t = timeSinceStart / duration;
            var posVal = VectorUtils.ListLerp(positionList, t);
            rainbowWipe.transform.position = posVal;
		},
		() => timeSinceStart < duration,
		() => 
		{ 
            // Destruction is scheduled a further duration after the movement ends, so the emitted
            // particles can fade out. The null check covers the wipe having been destroyed
            // elsewhere in the meantime.
            this.InvokeAsync(duration, () => { if (rainbowWipe != null) { Destroy(rainbowWipe); } });
		});
        return rainbowWipe;
    }

	/// <summary>
	/// Instantiate and play a particle effect at a given location.
	/// </summary>
	/// <returns>particle system gameobject.</returns>
    public GameObject PlayParticleEffect(GameObject effectPrefab, Vector3 position, Action onCompleteCallback = null, Transform parent = null, Vector3? localScale = null, float forceDuration = -1.0f)
    {
        GameObject effect = (GameObject)Instantiate(effectPrefab);
        return PlayParticleEffectImpl(effect, true, position, onCompleteCallback, parent, localScale, forceDuration);
    }

	public GameObject PlayPooledParticleEffect(ObjectPoolManager.PoolType poolType, Vector3 position, Action onCompleteCallback = null, Transform parent = null, Vector3? localScale = null, float forceDuration = -1.0f)
	{
		// The pooled object is cleared of leftover particles from its last use before it plays
		// again.
		GameObject effect = Managers.objectPoolManager.GetObject(poolType, position, Quaternion.identity);
		effect.particleSystem.Clear();
		// Passes false for destroyOnComplete so the pooled object is not destroyed when it
		// finishes.
		return PlayParticleEffectImpl(effect, false, position, onCompleteCallback, parent, localScale, forceDuration);
	}

	/// <summary>
	/// Returns the longest duration plus start delay over the effect's particle systems, unless an
	/// ExplicitDuration component gives the length directly.
	/// </summary>
	public static float GetComplexParticleEffectDuration(GameObject effect)
	{
		ExplicitDuration ed = effect.GetComponent<ExplicitDuration>();
		if (ed != null)
		{
			return ed.duration;
		}
		
		// Passing true also includes inactive children. If no particle systems are found, the
		// result is 0. Example: systems of 2s with a 0.5s delay and 1.5s with a 1.5s delay give
		// 2.5 and 3.0, so the result is 3.0.
		ParticleSystem[] psys = effect.GetComponentsInChildren<ParticleSystem>(true);
		float durationSeconds = 0.0f;
		for (int i = 0, iEnd = psys.Length; i < iEnd; ++i)
		{
			ParticleSystem ps = psys[i];
			float psysDuration = ps.duration + ps.startDelay;
			if (psysDuration > durationSeconds)
			{
				durationSeconds = psysDuration;
			}
		}
		return durationSeconds;
	}
	
	/// <summary>
	/// Parents, places and scales the effect, then schedules destruction and/or the callback after
	/// the length of the root particle system.
	/// </summary>
	private GameObject PlayParticleEffectImpl(GameObject effect, bool destroyOnComplete, Vector3 position, Action onCompleteCallback = null, Transform parent = null, Vector3? localScale = null, float forceDuration = -1.0f)
    {
		Transform effectTransform = effect.transform;
        // With no parent given, the effect goes under the level objects container.
        effectTransform.parent = parent ?? Managers.objectRegistry.levelObjects.transform;
        effectTransform.position = position;
        // With no localScale given, the scale is reset to one, whatever the scale on the prefab or
        // pooled object.
        effectTransform.localScale = localScale.HasValue ? localScale.Value : Vector3.one;

		float particleDuration = effect.particleSystem.duration + effect.particleSystem.startDelay;
		// Any positive forceDuration replaces the particle length. The default of -1 keeps the
		// particle length.
		if ( forceDuration > 0.0f )
		{
			particleDuration = forceDuration;
		}
		
        // Nothing is scheduled when there is nothing to destroy and no callback to run.
        if (destroyOnComplete || onCompleteCallback != null)
        {
			this.InvokeAsync(particleDuration, () => { if (destroyOnComplete) Destroy(effect); if (onCompleteCallback != null) onCompleteCallback(); });
        }
        return effect;
    }

	/// <summary>
	/// Static version that needs a MonoBehaviour to schedule the cleanup on. A null parent leaves
	/// the effect at the scene root.
	/// </summary>
	public static GameObject PlayMetaMapParticleEffect(GameObject effectPrefab, Vector3 position, Action onCompleteCallback = null, Transform parent = null, MonoBehaviour parentMB = null, Vector3? localScale = null, float forceDuration = -1.0f)
	{
		GameObject effect = (GameObject)Instantiate(effectPrefab, position, Quaternion.identity);
		Transform effectTransform = effect.transform;
		effectTransform.parent = parent;
		effectTransform.position = position;
		effectTransform.localScale = localScale.HasValue ? localScale.Value : Vector3.one;
		
		bool forceDurationEnabled = forceDuration > 0.0f;
		
		ParticleSystem ps = effect.particleSystem;
		// A looping effect is only cleaned up when forceDuration is set. Without parentMB, no
		// destruction and no callback are scheduled at all.
		if (!ps.loop || forceDurationEnabled)
		{
			if (parentMB != null)
			{
				float particleDuration = ps.duration + ps.startDelay;
				if ( forceDurationEnabled )
				{
					particleDuration = forceDuration;
				}
				
				parentMB.InvokeAsync(particleDuration, () => { Destroy(effect); if (onCompleteCallback != null) onCompleteCallback(); });
			}
		}
		return effect;
	}
	
	public TweenHelper PunchSpriteScale(tk2dSprite sprite, float scaleMultiplier, float durationIn, float durationOut, iTween.EaseType easeIn, iTween.EaseType easeOut, Action onComplete = null)
	{
		TweenHelper th = new TweenHelper();
		
		th.SetGameObject(sprite.gameObject);
		// The scale is captured once at call time, and the tween value multiplies it. Because
		// Punch starts at 1.0, the sprite starts at its original size.
		Vector3 initialScale = sprite.scale;
		th.SetUpdateCallback((value) => { sprite.scale = initialScale * value; });
		th.Punch(1.0f, scaleMultiplier, durationIn, durationOut, easeIn, easeOut);
		
		if (onComplete != null)
		{
			// The callback is timed on its own from the sum of both phases, not tied to the
			// tween's end.
			this.InvokeAsync(durationIn + durationOut, onComplete);
		}
		return th;
	}
	
	public static TweenHelper PunchScale(GameObject go, float scaleMultiplier, float durationIn, float durationOut, iTween.EaseType easeIn = iTween.EaseType.linear, iTween.EaseType easeOut = iTween.EaseType.linear, MonoBehaviour parentMB = null, Action onComplete = null)
	{
		TweenHelper th = new TweenHelper();
		
		th.SetGameObject(go);
		Vector3 initialScale = go.transform.localScale;
		th.SetUpdateCallback((value) => { go.transform.localScale = initialScale * value; });
		th.Punch(1.0f, scaleMultiplier, durationIn, durationOut, easeIn, easeOut);
		
		// The static version has no component of its own to schedule on, so onComplete runs only
		// when parentMB is supplied.
		if (onComplete != null && (parentMB != null))
		{
			parentMB.InvokeAsync(durationIn + durationOut, onComplete);
		}
		return th;
	}
	
	public TweenHelper FadeInOutSprite(tk2dSprite sprite, float durationIn, float durationOut, iTween.EaseType easeIn, iTween.EaseType easeOut, Action onComplete = null)
	{
		TweenHelper th = new TweenHelper();
		
		th.SetGameObject(sprite.gameObject);
		// The RGB values are captured now, and only the alpha changes afterwards.
		Color color = sprite.color;
		th.SetUpdateCallback((value) => { sprite.color = new Color(color.r, color.g, color.b, value); });
		// Alpha is set to 0 right away so the sprite is not seen at full opacity before the first
		// tween update.
		sprite.color = new Color(color.r, color.g, color.b, 0.0f);
		th.Punch(0.0f, 1.0f, durationIn, durationOut, easeIn, easeOut);
		
		if (onComplete != null)
		{
			this.InvokeAsync(durationIn + durationOut, onComplete);
		}
		return th;
	}

	public static TweenHelper FadeSprite(tk2dSprite sprite, float duration, bool fadeIn = false, iTween.EaseType easeType = iTween.EaseType.easeInOutSine)
	{
		if (sprite == null)
		{
			return null;
		}
		TweenHelper th = new TweenHelper();
		
		Action<float> updateCallback = (value) => 
		{ 
			// The current color is read on each update, so RGB changes made to the sprite during
			// the fade are kept.
			Color color = sprite.color;
			sprite.color = new Color(color.r, color.g, color.b, value); 
		};
		
		th.SetGameObject(sprite.gameObject);
		th.SetUpdateCallback(updateCallback);
		if (fadeIn)
		{
			th.Tween(0.0f, 1.0f, duration, easeType);	
		}
		else
		{
			// Fade-out runs from alpha 1 to 0 with easeInOutSine.
			th.Tween(1.0f, 0.0f, duration, iTween.EaseType.easeInOutSine);
		}
		return th;
	}
	
	public TweenHelper FadeSprite(tk2dSprite sprite, float duration, Color startColor, Color endColor, iTween.EaseType easeType = iTween.EaseType.easeInOutSine)
	{
		TweenHelper th = new TweenHelper();
		
		Action<float> updateCallback = (value) => 
		{ 
			// The tweened value from 0 to 1 is the lerp factor between the two colors.
			sprite.color = Color.Lerp(startColor, endColor, value); 
		};
		
		// The tween is bound to this manager's own object, not the sprite's object.
		th.SetGameObject(gameObject);
		th.SetUpdateCallback(updateCallback);
		th.Tween(0.0f, 1.0f, duration, easeType);
		return th;
	}
	
	// Fade textmesh, fading up from a 0.0f alpha or to a 0.0f alpha. Does not support color fading.
	public TweenHelper FadeTextMesh(tk2dTextMesh textMesh, float duration, bool fadeIn = false, iTween.EaseType easeType = iTween.EaseType.easeInOutSine)
	{
		TweenHelper th = new TweenHelper();
		
		Action<float> updateCallback;
		// With a gradient enabled, the alpha is applied to both color and color2, so both ends of
		// the gradient fade together.
		if (textMesh.useGradient)
		{
			updateCallback = (value) => 
			{
				// The text mesh may be destroyed while the tween is still running, so the update
				// does nothing in that case.
				if (textMesh == null)
				{
					return;
				}
				Color color = textMesh.color;
				color.a = value;
				textMesh.color = color;
				color = textMesh.color2;
				color.a = value;
				textMesh.color2 = color;
				// Commit is called after the color change so the new alpha is applied to the mesh.
				textMesh.Commit();
			};
		}
		else
		{
			updateCallback = (value) => 
			{ 
				if (textMesh == null)
				{
					return;
				}
				Color color = textMesh.color;
				color.a = value;
				textMesh.color = color; 
				textMesh.Commit();
			};
		}
		
		th.SetGameObject(gameObject);
		th.SetUpdateCallback(updateCallback);
		if (fadeIn)
		{
			th.Tween(0.0f, 1.0f, duration, easeType);	
		}
		else
		{
			th.Tween(1.0f, 0.0f, duration, iTween.EaseType.easeInOutSine);
		}
		return th;
	}

    public GameObject DisplayFeedbackImage(GameObject imagePrefab, Vector3 position, float duration = 1.5f, bool moveToShooter = true, float scaleFactor = 1.0f)
    {
        GameObject styleShotImageObject = (GameObject)Instantiate(imagePrefab);
        Transform imageObjTransform = styleShotImageObject.transform;
        imageObjTransform.parent = Managers.objectRegistry.levelObjectsTransform;
        // The 1.5 base scale is multiplied by scaleFactor. Example: a scaleFactor of 2 gives a
        // local scale of 3.
        imageObjTransform.localScale = 1.5f * scaleFactor * Vector3.one;
        // The z position is taken from the prefab, minus 0.1, rather than from the given position.
        imageObjTransform.localPosition = new Vector3(position.x, position.y, imagePrefab.transform.position.z - 0.1f);
        imageObjTransform.rotation = imagePrefab.transform.rotation;

        // When the prefab has a DestroyAfterDelay component, its delay is set to duration instead
        // of scheduling destruction here.
        DestroyAfterDelay delay = styleShotImageObject.GetComponent<DestroyAfterDelay>();
        if (delay != null)
        {
            delay.delay = duration;
        }
        else
        {
            this.InvokeAsync(duration, () => Destroy(styleShotImageObject));
        }
        // Grows from zero over the whole duration.
        iTween.ScaleFrom(styleShotImageObject, new Hashtable() { { "x", 0.0f }, { "y", 0.0f }, { "time", duration }, { "easetype", iTween.EaseType.easeOutCirc } });
        if (moveToShooter)
        {
            // Moves over the first half of the duration. The fade below covers the second half, so
            // with the default 1.5: movement runs from 0 to 0.75 and the fade from 0.75 to 1.5,
            // when the object is destroyed.
            iTween.MoveTo(styleShotImageObject, feedbackImageLocation, duration * 0.5f);
        }
        tk2dSprite sprite = styleShotImageObject.GetComponent<tk2dSprite>();
        if (sprite != null)
        {
            this.InvokeAsync(duration * 0.5f, () => FadeSprite(sprite, duration * 0.5f));
        }

        return styleShotImageObject;
    }

	// This blows up the pegs that we pass in at the same time, it is potentially very dangerous. activationDelay is 
	// so that the first explosion can be delayed to align with pusle or something.
	public void ExplodePegs(List<Peg> pegs, float activationDelay, Action onBeginCallback = null, Action onEndCallback = null, int numberOfCollisions = 2)
	{
		// Runs on this manager, so stopping the manager's coroutines also stops the explosion.
		StartCoroutine(ExplodePegsCoroutine(pegs, activationDelay, onBeginCallback, onEndCallback, numberOfCollisions));
	}
	
	// Pretty much only pegs you pass in just in case something bad happens
	private System.Collections.IEnumerator ExplodePegsCoroutine(List<Peg> pegs, float activationDelay, Action onBeginCallback, Action onEndCallback, int numberOfCollisions)
	{
        BoardManager boardManager = Managers.boardManager;

        // The lock is taken before the delay and released only after every peg is processed.
        boardManager.shotCompleteLock.Acquire(this);
		
		// This delay is so that the effect after the wormhole can be aligned2 with a pulse
		if ( activationDelay > 0.0f )
		{
			// This delay is so that the effect after the wormhole can be aligned2 with a pulse
			yield return new WaitForSeconds(activationDelay);
		}

		if ( onBeginCallback != null )
		{
			onBeginCallback();	
		}

		int pegsCount = pegs.Count;
		for ( int i = 0; i < pegsCount; ++i)
		{
			// Null entries are skipped.
			if (pegs[i] == null)
			{
				continue;
			}
			
			// Each peg gets numberOfCollisions calls to OnCollision with a null shape, two by
			// default. All of them happen in the same frame.
			for ( int j = 0; j < numberOfCollisions; ++j)
			{
				pegs[i].OnCollision(null);	
			}
		}
		
		if ( onEndCallback != null )
		{
			onEndCallback();
		}
		
		boardManager.shotCompleteLock.Release(this);
	}

	// This blows up the pegs that we pass in at the same time, it is potentially very dangerous. activationDelay is 
	// so that the first explosion can be delayed to align with pusle or something.
	public void ExplodePhysicsObjects(List<PegglePhysicsComponent> physObjects, float activationDelay)
	{
		base.StartCoroutine(ExplodePhysicsObjectsCoroutine(physObjects, activationDelay));
	}
	
	// Pretty much only pegs you pass in just in case something bad happens
	private System.Collections.IEnumerator ExplodePhysicsObjectsCoroutine(List<PegglePhysicsComponent> physObjects, float activationDelay)
	{
		BoardManager boardManager = Managers.boardManager;
		
		boardManager.shotCompleteLock.Acquire(this);
		
		// This delay is so that the effect after the wormhole can be aligned2 with a pulse
		if ( activationDelay > 0.0f )
		{
			// This delay is so that the effect after the wormhole can be aligned2 with a pulse
			yield return new WaitForSeconds(activationDelay);
		}

		int physObjectsCount = physObjects.Count;
		for ( int i = 0; i < physObjectsCount; ++i)
		{
			PegglePhysicsComponent ppc = physObjects[i];
			// Unity's null check skips components or objects that have already been destroyed.
			if (ppc && ppc.gameObject)
			{
				// Pegs are skipped, whether the component itself is a Peg or only sits on an
				// object that has a Peg.
				if (ppc is Peg || ppc.gameObject.GetComponent<Peg>() != null)
				{
					continue;	
				}
				ppc.OnAreaEffect();
			}
		}

		boardManager.shotCompleteLock.Release(this);
	}
}
