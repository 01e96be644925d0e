// Stand-in for the Swrve Unity SDK's SwrveSDK (analytics): sends nothing; it records the named events, user attributes
// and purchases that the game reports, for the host and tests to read back.
using System.Collections.Generic;
using System.Globalization;

public class SwrveSDK
{
    public readonly List<string> NamedEvents = new List<string>();
    public readonly Dictionary<string, string> UserAttributes = new Dictionary<string, string>();
    // One entry a purchase: "<quantity> <productId> <price> <currency>".
    public readonly List<string> Iaps = new List<string>();

    public void NamedEvent(string name)
    {
        NamedEvents.Add(name);
    }

    public void UserUpdate(Dictionary<string, string> attributes)
    {
        foreach (var attribute in attributes)
        {
            UserAttributes[attribute.Key] = attribute.Value;
        }
    }

    public void Iap(int quantity, string productId, double productPrice, string currency)
    {
        Iaps.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", quantity, productId, productPrice, currency));
    }
}
