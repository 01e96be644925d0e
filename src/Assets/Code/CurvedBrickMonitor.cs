/*
 * Edit-mode component that declares no members or behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CurvedBrickMonitor : MonoBehaviour
{
}
