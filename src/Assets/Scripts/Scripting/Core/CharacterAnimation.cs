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

	private int _renderQueue = -1;

	private void Awake()
	{
		this._animation = base.GetComponent<Animation>();
	}

	private void Start()
	{
		this.SetRenderQueue(this._renderQueue);
	}

	public float Play(CharacterAnimation.State state)
	{
		string text = null;
		if (this.isBossCharacter)
		{
			text = this.GetBossAnimationName(state);
		}
		else
		{
			switch (state)
			{
			case CharacterAnimation.State.Unknown:
				PDebug.LogWarning("Trying to play Unknown animation state");
				text = this.shooterIdleClip.name;
				break;
			case CharacterAnimation.State.ShooterIdle:
				text = this.shooterIdleClip.name;
				break;
			case CharacterAnimation.State.ShooterIdleVariation:
			{
				int num = UnityEngine.Random.Range(0, this.shooterIdleVariationClips.Length);
				text = this.shooterIdleVariationClips[num].name;
                break;
			}
            case CharacterAnimation.State.ShooterActivePower:
				text = this.shooterActivePowerClip.name;
				break;
			case CharacterAnimation.State.ShooterNervous:
				text = this.shooterNervousClip.name;
				break;
			case CharacterAnimation.State.ShooterExcited:
				if (this.shooterExcitedClip == null)
				{
					text = this.feverExcitedClip.name;
				}
				else
				{
					text = this.shooterExcitedClip.name;
				}
				break;
			case CharacterAnimation.State.ShooterDisappointed:
			{
				if (this.shooterDisappointedClip == null)
				{
					int num2 = UnityEngine.Random.Range(0, this.feverDisappointedClips.Length);
					text = this.feverDisappointedClips[num2].name;
				}
				else
				{
					text = this.shooterDisappointedClip.name;
				}
				break;
			}
			case CharacterAnimation.State.FeverIdle:
				text = this.feverIdleClip.name;
				break;
			case CharacterAnimation.State.FeverExcited:
				text = this.feverExcitedClip.name;
				break;
			case CharacterAnimation.State.FeverDisappointed:
			{
				int num3 = UnityEngine.Random.Range(0, this.feverDisappointedClips.Length);
				text = this.feverDisappointedClips[num3].name;
                break;
			}
			case CharacterAnimation.State.FeverNervous:
				text = this.feverNervousClip.name;
				break;
			}
		}
		this._animation.Play(text, PlayMode.StopAll);
		this._state = state;
		AnimationState animationState = this._animation[text];
		return animationState.length / animationState.speed;
	}

	private string GetBossAnimationName(CharacterAnimation.State state)
	{
		if (state == CharacterAnimation.State.ShooterActivePower)
		{
			return this.shooterActivePowerClip.name;
		}
		bool flag = Managers.playerScoreManager.runningTotalScore > Managers.bossScoreManager.runningTotalScore;
		if (flag && Managers.bossBattleManager.aiTurnsRemaining <= 1)
		{
			return this.bossAngryLastShotClip.name;
		}
		if (flag && Managers.bossBattleManager.aiTurnsTaken >= 1)
		{
			return this.bossAngryClip.name;
		}
		if (state == CharacterAnimation.State.ShooterIdleVariation)
		{
			int num = UnityEngine.Random.Range(0, this.shooterIdleVariationClips.Length);
			return this.shooterIdleVariationClips[num].name;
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
			SkinnedMeshRenderer component = base.gameObject.GetComponent<SkinnedMeshRenderer>();
			this._sharedMaterial = component.sharedMaterial;
		}
		this._renderQueue = targetRenderQueue;
		this._sharedMaterial.renderQueue = this._renderQueue;
	}
}
