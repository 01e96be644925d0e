// Stand-in for Wwise's AkCallbackManager: the callback delegate of AkSoundEngine.PostEvent and the info objects it passes.
public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, object in_info);

    public class AkEventCallbackInfo
    {
    }

    public class AkMusicSyncCallbackInfo
    {
        public string pszUserCueName;
    }
}
