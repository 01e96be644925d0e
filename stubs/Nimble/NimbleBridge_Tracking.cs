// Stand-in for EA Nimble's tracking (usage sharing) component: sends nothing; keeps the player's on/off choice,
// on by default as in the SDK.
public class NimbleBridge_Tracking
{
    private static NimbleBridge_Tracking _component;

    private bool _enabled = true;

    private NimbleBridge_Tracking()
    {
    }

    public static NimbleBridge_Tracking GetComponent()
    {
        if (_component == null)
        {
            _component = new NimbleBridge_Tracking();
        }
        return _component;
    }

    public bool IsEnabled()
    {
        return _enabled;
    }

    public void SetEnabled(bool enabled)
    {
        _enabled = enabled;
    }
}
