/*
 * Component that declares no members or behaviour of its own.
 */
using UnityEngine;

public class CurvedBrickStamper : MonoBehaviour
{
}
