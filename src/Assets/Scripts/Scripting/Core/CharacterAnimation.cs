/*
 * Chooses and plays animation clips for a character from a requested State and reports how long
 * the chosen clip lasts. Non-boss characters map each state to an assigned clip, picking at random
 * among variations and falling back to fever clips where a shooter clip is unassigned. Boss
 * characters pick by score standing and turn count instead. SetRenderQueue changes the render
 * queue of the character's shared skinned-mesh material.
 */
using System;
using UnityEngine;

public class CharacterAnimation : MonoBehaviour
{
	public enum State
	{
		Unknown,
		ShooterIdle,
		ShooterIdleVariation,
		ShooterActivePower,
		ShooterNervous,
		ShooterExcited,
		ShooterDisappointed,
		FeverIdle,
		FeverExcited,
		FeverDisappointed,
		FeverNervous
	}

	public AnimationClip shooterIdleClip;

	public AnimationClip[] shooterIdleVariationClips;

	public AnimationClip shooterActivePowerClip;

	public AnimationClip shooterNervousClip;

	public AnimationClip shooterExcitedClip;

	public AnimationClip shooterDisappointedClip;

	public AnimationClip feverIdleClip;

	public AnimationClip feverExcitedClip;

	public AnimationClip[] feverDisappointedClips;

	public AnimationClip feverNervousClip;

	public AnimationClip bossAngryClip;

	public AnimationClip bossAngryLastShotClip;

	public bool isBossCharacter;

	private Animation _animation;

	private CharacterAnimation.State _state;

	private Material _sharedMaterial;

	/// <summary>
	/// This is applied in Start; -1 on a Unity material means the shader's own queue is used.
	/// </summary>
	private int _renderQueue = -1;

	/// <summary>
	/// The Animation component is cached here, before Start, since Play depends on it.
	/// </summary>
	private void Awake()
	{
		this._animation = base.GetComponent<Animation>();
	}

	private void Start()
	{
		this.SetRenderQueue(this._renderQueue);
	}

	/// <summary>
	/// Returns the chosen clip's playing time in seconds, its length divided by its speed: a 2 s
	/// clip at speed 2 returns 1.
	/// </summary>
	public float Play(CharacterAnimation.State state)
	{
		string clipName = null;
		if (this.isBossCharacter)
		{
			clipName = this.GetBossAnimationName(state);
		}
		else
		{
			switch (state)
			{
			case CharacterAnimation.State.Unknown:
				PDebug.LogWarning("Trying to play Unknown animation state");
				clipName = this.shooterIdleClip.name;
				break;
			case CharacterAnimation.State.ShooterIdle:
				clipName = this.shooterIdleClip.name;
				break;
			case CharacterAnimation.State.ShooterIdleVariation:
			{
				// Random.Range with integer bounds excludes the upper bound, so with three clips
				// the index is 0, 1 or 2.
				int clipIndex = UnityEngine.Random.Range(0, this.shooterIdleVariationClips.Length);
				clipName = this.shooterIdleVariationClips[clipIndex].name;
                break;
			}
            case CharacterAnimation.State.ShooterActivePower:
				clipName = this.shooterActivePowerClip.name;
				break;
			case CharacterAnimation.State.ShooterNervous:
				clipName = this.shooterNervousClip.name;
				break;
			case CharacterAnimation.State.ShooterExcited:
				if (this.shooterExcitedClip == null)
				{
					clipName = this.feverExcitedClip.name;
				}
				else
				{
					clipName = this.shooterExcitedClip.name;
				}
				break;
			case CharacterAnimation.State.ShooterDisappointed:
			{
				if (this.shooterDisappointedClip == null)
				{
					int clipIndex = UnityEngine.Random.Range(0, this.feverDisappointedClips.Length);
					clipName = this.feverDisappointedClips[clipIndex].name;
				}
				else
				{
					clipName = this.shooterDisappointedClip.name;
				}
				break;
			}
			case CharacterAnimation.State.FeverIdle:
				clipName = this.feverIdleClip.name;
				break;
			case CharacterAnimation.State.FeverExcited:
				clipName = this.feverExcitedClip.name;
				break;
			case CharacterAnimation.State.FeverDisappointed:
			{
				int clipIndex = UnityEngine.Random.Range(0, this.feverDisappointedClips.Length);
				clipName = this.feverDisappointedClips[clipIndex].name;
                break;
			}
			case CharacterAnimation.State.FeverNervous:
				clipName = this.feverNervousClip.name;
				break;
			}
		}
		// StopAll stops every other clip before this one starts; the requested state, not the
		// resolved clip, is what gets recorded.
		this._animation.Play(clipName, PlayMode.StopAll);
		this._state = state;
		AnimationState animationState = this._animation[clipName];
		return animationState.length / animationState.speed;
	}

	/// <summary>
	/// For a boss, ShooterActivePower is honoured first; other states fall to score-based choices,
	/// then to an idle variation or plain idle.
	/// </summary>
	private string GetBossAnimationName(CharacterAnimation.State state)
	{
		if (state == CharacterAnimation.State.ShooterActivePower)
		{
			return this.shooterActivePowerClip.name;
		}
		// Example: player 500, boss 400 and one AI turn remaining gives the last-shot clip; with
		// two turns remaining and one taken it gives the angry clip instead.
		bool playerAhead = Managers.playerScoreManager.runningTotalScore > Managers.bossScoreManager.runningTotalScore;
		if (playerAhead && Managers.bossBattleManager.aiTurnsRemaining <= 1)
		{
			return this.bossAngryLastShotClip.name;
		}
		if (playerAhead && Managers.bossBattleManager.aiTurnsTaken >= 1)
		{
			return this.bossAngryClip.name;
		}
		if (state == CharacterAnimation.State.ShooterIdleVariation)
		{
			int clipIndex = UnityEngine.Random.Range(0, this.shooterIdleVariationClips.Length);
			return this.shooterIdleVariationClips[clipIndex].name;
		}
		return this.shooterIdleClip.name;
	}

	public CharacterAnimation.State GetState()
	{
		return this._state;
	}

	public void SetRenderQueue(int targetRenderQueue)
	{
		if (this._sharedMaterial == null)
		{
			// The material is fetched once and cached; being the shared material, a change reaches
			// every renderer that uses it.
			SkinnedMeshRenderer component = base.gameObject.GetComponent<SkinnedMeshRenderer>();
			this._sharedMaterial = component.sharedMaterial;
		}
		this._renderQueue = targetRenderQueue;
		this._sharedMaterial.renderQueue = this._renderQueue;
	}
}
