/*
 * Power subclass that adds nothing to MasterPower's behaviour.
 */
using TouchScript.Gestures;
using UnityEngine;

public class EmptyMaster : MasterPower {
}
