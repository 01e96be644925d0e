using UnityEngine;

/// <summary>
/// Put on an effect prefab to give its duration instead of the one computed from its particle systems.
/// </summary>
public class ExplicitDuration : MonoBehaviour
{
    public float duration;
}
