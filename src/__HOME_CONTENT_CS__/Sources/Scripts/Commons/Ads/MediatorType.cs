/// <summary>
/// The ad networks; Auto lets the Ultra mediation layer pick one.
/// </summary>
public enum MediatorType
{
	Unknown,
	Auto,
	SuperSonicAds,
	AdColony
}
