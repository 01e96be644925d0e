// Stand-in for EA Nimble's Synergy environment component: the stand-in SDK needs no server configuration to fetch,
// so its environment data is always available.
public class NimbleBridge_SynergyEnvironment
{
    private static NimbleBridge_SynergyEnvironment _component;

    private NimbleBridge_SynergyEnvironment()
    {
    }

    public static NimbleBridge_SynergyEnvironment GetComponent()
    {
        if (_component == null)
        {
            _component = new NimbleBridge_SynergyEnvironment();
        }
        return _component;
    }

    public bool IsDataAvailable()
    {
        return true;
    }
}
