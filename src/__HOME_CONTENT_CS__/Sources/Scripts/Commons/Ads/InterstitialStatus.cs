/// <summary>
/// The states an ad network reports for its interstitials (and AdColony for its videos).
/// </summary>
public enum InterstitialStatus
{
	Initialized,
	InitializationError,
	Loading,
	Presented,
	WillOpen,
	Error,
	Closed,
	Dismissed
}
