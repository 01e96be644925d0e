using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extra green pegs boost.
/// Converts a random blue peg to a green peg at the beginning of the game
/// </summary>
public class ExtraGreenPegs : Boost
{
	/// <summary>
	/// The special effect that plays when revealing the boosted peg
	/// </summary>
	public GameObject boostRevealFX;
	
	/// <summary>
	/// The boosted peg that was converted from blue
	/// </summary>
	private Peg _boostedPeg;

    public override BoostType boostType
    {
        get
        {
          return BoostType.ExtraGreenPegs;
        }
    }

    public override void Activate()
    {
        // Conversion waits for the first ReadyToShoot state after activation.
        Managers.boardManager.OnStateChanged += DetectFirstReadyToShoot;
    }
    
    private void DetectFirstReadyToShoot(BoardManager.State state)
    {
        if (state == BoardManager.State.ReadyToShoot)
        {
            List<Peg> bluePegs = Managers.pegManager.FindAllBluePegs();
            // The int overload of Random.Range excludes the maximum, so this gives 0 to Count-1.
            // An empty list yields 0 and the indexing throws.
            int randomBlue = Random.Range(0, bluePegs.Count);
            _boostedPeg = bluePegs[randomBlue];
            RevealBoostedPeg();
            
            // Unsubscribes so only the first ReadyToShoot converts a peg.
            Managers.boardManager.OnStateChanged -= DetectFirstReadyToShoot;
        }
    }
    
    private void RevealBoostedPeg()
    {
        // The peg becomes green inside the effect's callback, not immediately. The sound below
        // plays right away.
        Managers.effectManager.PlayParticleEffect(
            boostRevealFX, 
            _boostedPeg.transform.position + Vector3.back * 0.1f,
            () => { _boostedPeg.type = Peg.Type.Green; },
            null,
            null,
			EffectManager.GetComplexParticleEffectDuration(boostRevealFX)
		);
		
        Managers.soundManager.GreenPegCreated(_boostedPeg);
    }
    
    /// <summary>
    /// Used for Boosts not available in the Curated Randomness Tests
    /// </summary>
    public override bool CanActivate()
    {
        // Needs green pegs on the board and no curated peg refill.
        return Managers.pegManager.greenPegsCount > 0 &&
            !Managers.curatedRandomnessManager.refillPegs;
    }
}
