// Stand-in for EA Endure's UnityHttpStringPoster: the one object that POSTs a string to a URL through UnityEngine.WWW
// (answered by the WWW stand-in's server folder) and calls back with the answer's text or the error.
using System;
using System.Collections;
using System.Text;
using UnityEngine;

namespace Endure
{
    public class UnityHttpStringPoster : MonoBehaviour
    {
        private static UnityHttpStringPoster _instance;

        public static UnityHttpStringPoster GetInstance()
        {
            if (_instance == null)
            {
                var go = new GameObject("_UnityHttpStringPoster");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<UnityHttpStringPoster>();
            }
            return _instance;
        }

        public void UploadString(string url, string body, Action<string> onSuccess, Action<string> onError)
        {
            StartCoroutine(Upload(url, body, onSuccess, onError));
        }

        private IEnumerator Upload(string url, string body, Action<string> onSuccess, Action<string> onError)
        {
            var headers = new Hashtable();
            headers["Content-Type"] = "application/json";
            WWW www = new WWW(url, Encoding.UTF8.GetBytes(body), headers);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                if (onError != null)
                {
                    onError(www.error);
                }
            }
            else if (onSuccess != null)
            {
                onSuccess(www.text);
            }
        }
    }
}
