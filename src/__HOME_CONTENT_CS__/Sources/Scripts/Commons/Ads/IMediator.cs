/// <summary>
/// An ad network as AdsMediatorManager drives it (SuperSonicMediator, AdColonyMediator).
/// </summary>
public interface IMediator
{
	bool CanShowInterstitial();
	bool CanShowRewardVideo();
	bool ShowInterstitial();
	bool ShowRewardVideo();
	void ShowOfferWall(object userInfo = null);
}
