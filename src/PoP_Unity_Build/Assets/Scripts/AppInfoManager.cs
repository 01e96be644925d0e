/*
 * Forces an app update when the build is older than a minimum version set on the server. When
 * server tunables load, it compares the bundle version with the appMinVersion_android tunable, one
 * dotted part at a time. If the build is older, it shows a native alert whose callback is
 * OpenAppUpdateURL on this object, which opens the update URL tunable if one is set.
 */
using System;
using UnityEngine;

public class AppInfoManager : MonoBehaviour
{
    private const string KeyAppMinVersion = "appMinVersion_android";
    private const string KeyAppUpdateURL_RestOfWorld = "appUpdateURL_row";

    public string forceUpdateDialogTitle;
    public string forceUpdateDialogText;
    public float suspendedSessionTimeout;

    private void Awake()
    {
        SharedManagers.serverTunablesManager.OnTunablesLoaded += CheckAppMinVersion;
    }

    private void CheckAppMinVersion(ServerTunablesManager.TunablesSource source)
    {
        // A missing tunable defaults to "0", which no version compares below.
        string appMinVersionStr = ServerTunablesManager.QueryString(KeyAppMinVersion, "0");
        string[] minVersionVals = appMinVersionStr.Split(new char[] { '.' });
        int iMinVersionVals = minVersionVals.Length;

        string bundleVersionStr = GetBundleVersion();
        string[] curVersionVals = bundleVersionStr.Split(new char[] { '.' });
        int iCurVersionVals = curVersionVals.Length;

        int toCheck = Math.Min(iMinVersionVals, iCurVersionVals);
        int compareResult = 0;

        for (int i = 0; i < toCheck; ++i)
        {
            long curVersionVal = 0;
            // A part that fails to parse counts as 0, so "2b" compares as 0.
            long.TryParse(curVersionVals[i], out curVersionVal);

            long minVersionVal = 0;
            long.TryParse(minVersionVals[i], out minVersionVal);


            // Parts compare as numbers, not text: build 1.10 against minimum 1.9 gives 10 > 9, so
            // it passes.
            if (curVersionVal < minVersionVal)
            {
                compareResult = -1;
                break;
            }
            else if (curVersionVal > minVersionVal)
            {
                compareResult = 1;
                break;
            }
        }


        //If version was the same up until now
        if (compareResult == 0)
        {
            // When all shared parts match, extra parts that only the minimum has decide the
            // result, and only if one is nonzero. Example: build 1.2 passes against 1.2.0 but
            // fails against 1.2.1.
            if (iMinVersionVals <= iCurVersionVals)
            {
                compareResult = 1;
            }
            else
            {
                bool allZeros = true;

                for (int i = iCurVersionVals; i < iMinVersionVals; ++i)
                {
                    long minVersionVal = 0;
                    long.TryParse(minVersionVals[i], out minVersionVal);

                    if (minVersionVal != 0)
                    {
                        allZeros = false;
                        break;
                    }
                }


                if (allZeros)
                {
                    compareResult = 1;
                }
                else
                {
                    compareResult = -1;
                }
            }
        }


        if (compareResult < 0)
        {
            // Passes this GameObject and the method name OpenAppUpdateURL as the alert's callback
            // target.
            NativeAlertHelper.ShowNativeAlert(SharedManagers.localizationManager.GetLocalizedString(forceUpdateDialogTitle), SharedManagers.localizationManager.GetLocalizedString(forceUpdateDialogText), gameObject, "OpenAppUpdateURL", string.Empty);
        }
    }

    private void OpenAppUpdateURL(string param)
    {
        // A null default means nothing is opened when the tunable is absent or empty.
        string appUpdateURL = ServerTunablesManager.QueryString(KeyAppUpdateURL_RestOfWorld, null);

        if (!string.IsNullOrEmpty(appUpdateURL))
        {
            Application.OpenURL(appUpdateURL);
        }
    }

    public string GetBundleVersion()
    {
        return Platform.GetBundleVersion();
    }


    private void OnApplicationQuit()
    {
    }

    private void OnApplicationPause(bool paused)
    {
    }
}
