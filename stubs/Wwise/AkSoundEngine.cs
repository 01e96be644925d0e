// Stand-in for Wwise's AkSoundEngine (Audiokinetic Unity integration): plays nothing. It records the events posted,
// the states, switches and RTPC values set, the game objects registered and the banks loaded, so that the game, the host
// and tests can read them back. End-of-event callbacks that a PostEvent asks for come on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine
{
    public const int AK_DEFAULT_POOL_ID = -1;

    // Read-back records (newest last / latest value per key).
    public static readonly List<string> PostedEvents = new List<string>();
    public static readonly Dictionary<string, string> States = new Dictionary<string, string>();
    public static readonly Dictionary<string, string> Switches = new Dictionary<string, string>();
    public static readonly Dictionary<string, float> RTPCValues = new Dictionary<string, float>();
    public static readonly Dictionary<string, uint> LoadedBanks = new Dictionary<string, uint>();
    public static readonly HashSet<GameObject> RegisteredGameObjects = new HashSet<GameObject>();
    public static bool IsSuspended { get; private set; }

    private static uint _lastPlayingID;

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        return PostEvent(eventName, gameObject, 0, null, null);
    }

    public static uint PostEvent(string eventName, GameObject gameObject, uint flags, AkCallbackManager.EventCallback callback, object cookie)
    {
        PostedEvents.Add(eventName);
        uint playingID = ++_lastPlayingID;
        // Nothing plays, so an event ends at once; music sync callbacks (beats, user cues) never come.
        if (callback != null && (flags & (uint)AkCallbackType.AK_EndOfEvent) != 0)
        {
            var info = new AkCallbackManager.AkEventCallbackInfo();
            EngineLoop.NextFrame(() => callback(cookie, AkCallbackType.AK_EndOfEvent, info));
        }
        return playingID;
    }

    public static void RegisterGameObj(GameObject gameObject)
    {
        RegisteredGameObjects.Add(gameObject);
    }

    public static void SetRTPCValue(string name, float value)
    {
        RTPCValues[name] = value;
    }

    public static void SetRTPCValue(string name, float value, GameObject gameObject)
    {
        RTPCValues[name] = value;
    }

    public static void SetState(string stateGroup, string state)
    {
        States[stateGroup] = state;
    }

    public static void SetSwitch(string switchGroup, string switchState, GameObject gameObject)
    {
        Switches[switchGroup] = switchState;
    }

    public static void LoadBank(string bankName, int memPoolId, out uint bankID)
    {
        bankID = GetIDFromString(bankName);
        LoadedBanks[bankName] = bankID;
    }

    public static void UnloadBank(uint bankID, IntPtr inMemoryBankPtr)
    {
        foreach (var bank in LoadedBanks)
        {
            if (bank.Value == bankID)
            {
                LoadedBanks.Remove(bank.Key);
                break;
            }
        }
    }

    public static void Suspend()
    {
        IsSuspended = true;
    }

    public static void WakeupFromSuspend()
    {
        IsSuspended = false;
    }

    // Wwise names its objects by the 32-bit FNV-1 hash of the lower-case name.
    private static uint GetIDFromString(string name)
    {
        uint hash = 2166136261;
        foreach (char c in name.ToLowerInvariant())
        {
            hash = unchecked(hash * 16777619) ^ (byte)c;
        }
        return hash;
    }
}
