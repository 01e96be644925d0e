// Stand-in for the Swrve Unity SDK's SwrveComponent: the one instance through which the game reaches the Swrve SDK.
public class SwrveComponent
{
    private static readonly SwrveComponent _instance = new SwrveComponent();

    public static SwrveComponent Instance
    {
        get { return _instance; }
    }

    public readonly SwrveSDK SDK = new SwrveSDK();
}
