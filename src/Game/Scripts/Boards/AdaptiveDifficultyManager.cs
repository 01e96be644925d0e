using System;
using UnityEngine;

/// <summary>
/// Eases a level that the player keeps losing. Before the pegs are coloured, it sets the peg manager's weight
/// functions from the lives already lost on this level: with each loss (up to maxLossesCounted) the orange and
/// green pegs are more likely to be picked near the cannon, where they are easiest to hit. With no losses every
/// peg is equally likely.
/// </summary>
public class AdaptiveDifficultyManager : MonoBehaviour
{
	public float weightPerLoss = 0.5f;
	public int maxLossesCounted = 4;

	public void SetPegWeightFunctions()
	{
		PegManager pegManager = Managers.pegManager;
		int losses = Math.Min(PersistedDataManager.instance.GetLivesLostOnLevel(Application.loadedLevelName), maxLossesCounted);

		Func<Peg, float> weightFunction = (peg) => 1f;

		if (losses > 0)
		{
			Vector3 cannonPosition = Managers.objectRegistry.primaryShooter.transform.position;
			float farthest = 0f;
			foreach (Peg peg in pegManager.allPegsAndBricks)
			{
				farthest = Mathf.Max(farthest, Mathf.Sqrt(VectorUtils.Get2DDistanceSquared(peg.transform.position, cannonPosition)));
			}

			if (farthest > 0f)
			{
				float ease = weightPerLoss * losses;
				weightFunction = (peg) =>
				{
					float distance = Mathf.Sqrt(VectorUtils.Get2DDistanceSquared(peg.transform.position, cannonPosition));
					return 1f + ease * (1f - distance / farthest);
				};
			}
		}

		pegManager.orangePegWeightFunction = weightFunction;
		pegManager.greenPegWeightFunction = weightFunction;
	}
}
