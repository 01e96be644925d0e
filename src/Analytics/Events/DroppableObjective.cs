/// <summary>
/// An objective whose things fall off the board (eggs, gems). The fever slowdown asks it for the last thing about to drop.
/// </summary>
public interface DroppableObjective
{
    /// <summary>
    /// When every remaining thing is moving and below the drop threshold, the one that will drop last (the highest); else null.
    /// </summary>
    UnityEngine.GameObject AreAllThingsAboutToBeDropped();
}
