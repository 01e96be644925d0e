// Stand-in for Wwise's AkCallbackType: the callback flags that AkSoundEngine.PostEvent takes (Wwise's values).
public enum AkCallbackType
{
    AK_EndOfEvent = 0x0001,
    AK_MusicSyncUser = 0x2000,
}
