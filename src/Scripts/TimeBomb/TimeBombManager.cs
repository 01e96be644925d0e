/*
 * Keeps the list of live time bombs, which add themselves in Start and remove themselves on
 * destroy, and passes turn changes and explosion requests to every bomb in it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeBombManager : MonoBehaviour
{
    private List<TimeBomb> _timeBombs = new List<TimeBomb>();

    public List<TimeBomb> timeBombs { get { return _timeBombs; } }

    public void RegisterTimeBomb(TimeBomb timeBomb)
    {
        _timeBombs.Add(timeBomb);
    }

    public void UnregisterTimeBomb(TimeBomb timeBomb)
    {
        _timeBombs.Remove(timeBomb);
    }

    public void AddTurnsToBombs(int turnsToAdd)
    {
        List<TimeBomb> timeBombs = Managers.timeBombManager.timeBombs;
        for (int i = 0, count = timeBombs.Count; i < count; ++i)
        {
            timeBombs[i].AddTurns(turnsToAdd);
        }
    }

    /// <summary>
    /// Each bomb decides for itself, and only bombs at zero turns or fewer start exploding.
    /// </summary>
    public void ExplodeBombs()
    {
        for (int i = 0, count = timeBombs.Count; i < count; ++i)
        {
            timeBombs[i].Explode();
        }
    }

}
