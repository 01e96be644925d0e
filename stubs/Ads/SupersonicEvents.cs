// Stand-in for the Supersonic (ironSource) Unity SDK's SupersonicEvents: the SDK's static events that the game
// subscribes; the Supersonic stand-in raises them.
using System;
using System.Collections.Generic;

public static class SupersonicEvents
{
    public static event Action onISInitSuccessEvent;
    public static event Action<string> onISInitFailEvent;
    public static event Action onISLoadedEvent;
    public static event Action<string> onISLoadedFailEvent;
    public static event Action<string> onISShowFailEvent;
    public static event Action onISDidCloseEvent;
    public static event Action onISWillOpenEvent;

    public static event Action<Dictionary<string, object>> onRVInitSuccessEvent;
    public static event Action<string> onRVInitFailEvent;
    public static event Action onRVNoMoreOffersEvent;
    public static event Action<int> onRVAdCreditedEvent;
    public static event Action<string> onRVShowFailEvent;

    public static event Action<Dictionary<string, object>> onOWAdCreditedEvent;
    public static event Action<string> onGetOWCreditsFailedEvent;
    public static event Action<string> onOWShowFailEvent;

    internal static void ISInitSuccess() { if (onISInitSuccessEvent != null) onISInitSuccessEvent(); }
    internal static void ISInitFail(string description) { if (onISInitFailEvent != null) onISInitFailEvent(description); }
    internal static void ISLoaded() { if (onISLoadedEvent != null) onISLoadedEvent(); }
    internal static void ISLoadedFail(string description) { if (onISLoadedFailEvent != null) onISLoadedFailEvent(description); }
    internal static void ISShowFail(string description) { if (onISShowFailEvent != null) onISShowFailEvent(description); }
    internal static void ISDidClose() { if (onISDidCloseEvent != null) onISDidCloseEvent(); }
    internal static void ISWillOpen() { if (onISWillOpenEvent != null) onISWillOpenEvent(); }

    internal static void RVInitSuccess(Dictionary<string, object> info) { if (onRVInitSuccessEvent != null) onRVInitSuccessEvent(info); }
    internal static void RVInitFail(string description) { if (onRVInitFailEvent != null) onRVInitFailEvent(description); }
    internal static void RVNoMoreOffers() { if (onRVNoMoreOffersEvent != null) onRVNoMoreOffersEvent(); }
    internal static void RVAdCredited(int credits) { if (onRVAdCreditedEvent != null) onRVAdCreditedEvent(credits); }
    internal static void RVShowFail(string description) { if (onRVShowFailEvent != null) onRVShowFailEvent(description); }

    internal static void OWAdCredited(Dictionary<string, object> credits) { if (onOWAdCreditedEvent != null) onOWAdCreditedEvent(credits); }
    internal static void GetOWCreditsFailed(string description) { if (onGetOWCreditsFailedEvent != null) onGetOWCreditsFailedEvent(description); }
    internal static void OWShowFail(string description) { if (onOWShowFailEvent != null) onOWShowFailEvent(description); }
}
