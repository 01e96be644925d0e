using UnityEngine;

/// <summary>
/// Add this to a gameobject to say that we don't want to enforce the initial position of it
/// </summary>
public class DoNotForcePosition : MonoBehaviour
{
}
