using UnityEngine;

/// <summary>
/// Add this to a gameobject to say that we don't want to enforce the initial scale of it
/// </summary>
public class DoNotForceScale : MonoBehaviour
{
}
