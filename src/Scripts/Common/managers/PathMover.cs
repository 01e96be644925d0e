using UnityEngine;

public class PathMover : Mover
{
	public CurvySpline Path;
	public EndOfPathActionType EndOfPathAction;
	
	[HideInInspector]
	public bool NoEasingOnWraps;
	
	/// <summary>
	/// Offset from the spline's start to where the object was placed; adding it to every sampled
	/// point makes the object follow the path's shape from its own position.
	/// </summary>
	private Vector3 		_positionOffset;
	private float			_accumulatedTime;
	private float 			_wrapTime;
	private float			_wrapTimeReciprocal;
	private Transform 		_transform;
	
	public ObjectPoolManager.PoolType wrapEffectType = ObjectPoolManager.PoolType.Unknown;
	private Peg[] _childPegs;
	private float _previousT1;
	
	public enum EndOfPathActionType
	{
		PINGPONG,
		WRAP
	}
	
	private void Awake()
	{
		_transform = transform;
	}
	
	protected override void Init()
	{
		// Refresh now so we don't wait for the next frame.
		Path.RefreshImmediately();
		
		// Get current position offset from start position.
		Vector3 startPosition = _transform.position;
		Vector3 interpolatedStartPosition = Path.Interpolate(0);
		_positionOffset = startPosition - interpolatedStartPosition;
		
		// Time it takes to wrap from 1 to 0.
		_wrapTime = time * 0.5f;
		// A wrap cycle crosses the path once in half of time, while a ping-pong cycle goes out and
		// back over the full time.
		_wrapTimeReciprocal = 1 / _wrapTime;
		
		if(EndOfPathAction == EndOfPathActionType.WRAP) phase *= 0.5f;
		
		if(wrapEffectType != ObjectPoolManager.PoolType.Unknown) _childPegs = GetComponentsInChildren<Peg>();
	}
	
	protected override void ApplyMover(float dt)
	{
		float t1 = 0;
		float t2 = 0;
		
		_accumulatedTime += dt;
		
		if(EndOfPathAction == EndOfPathActionType.PINGPONG)
		{
			// Cosine easing sends t2 from 0 at t1=0 to 1 at t1=0.5 and back to 0 at t1=1, e.g.
			// t1=0.25 gives t2=0.5; PingPong leaves this 0–1 value unchanged.
			t1 = (_accumulatedTime % time) * _timeReciprocal;
			t2 = 1 - Mathf.PingPong(Mathf.Cos(t1 * Mathf.PI * 2) * 0.5f + 0.5f, 1);
		}
		else if(EndOfPathAction == EndOfPathActionType.WRAP)
		{
			t1 = (_accumulatedTime % _wrapTime) * _wrapTimeReciprocal;
			// A negative remainder or negative _wrapTime yields t1 in (-1,0]; adding 1 moves it
			// into range.
			if(t1 < 0) t1 ++;
			
			// Eased t2 is 0.5 - 0.5cos(πt1), slow at both ends.
			if(NoEasingOnWraps) t2 = t1;
			else t2 = 1 - (Mathf.Cos(t1 * Mathf.PI) * 0.5f + 0.5f);
		}
		
		Vector3 interpolatedPosition = Path.Interpolate(t2) + _positionOffset;
		
		// Play wrap effect?
		PlayWrapEffect(t1, _transform.position, interpolatedPosition);
		
		_transform.position = interpolatedPosition;
		
		_isDirty = true;
	}
	
	private void PlayWrapEffect(float t1, Vector3 prevPosition, Vector3 currPosition)
	{
		if(wrapEffectType != ObjectPoolManager.PoolType.Unknown)
		{
			// A jump back in t1 (forward for negative _wrapTime) marks a wrap; this also fires at
			// each ping-pong cycle restart.
			if((_wrapTime > 0 && _previousT1 > t1) || (_wrapTime < 0 && _previousT1 < t1))
			{
				int numPegs = _childPegs.Length;
				int aliveCounter = 0;
				int visibleCounter = 0;
				for(int i = 0; i < numPegs; i ++)
				{
					Peg peg = _childPegs[i];
					if(peg != null)
					{
						aliveCounter ++;
						if(peg.renderer.enabled) visibleCounter ++;
					}
				}
				
				if(visibleCounter > 0)
				{
					EffectManager effectManager = Managers.effectManager;
					effectManager.PlayPooledParticleEffect(wrapEffectType, prevPosition, null);
					effectManager.PlayPooledParticleEffect(wrapEffectType, currPosition, null);
				}
				else if(aliveCounter == 0)
				{
					wrapEffectType = ObjectPoolManager.PoolType.Unknown;
					_childPegs = null;
				}
			}
		}
		
		_previousT1 = t1;
	}
}
