/*
 * Per-gate settings; the field initializers are the defaults used without tunables.
 */
using UnityEngine;

public class CrewGateTunableData
{
	public MTXBundle crewGateBundle;
	public int durationInHours = 6;
	public int minRequiredFriends = 3;
	public bool isEnabled = true;
	public bool showTimer = true;
}
