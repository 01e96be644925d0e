// Stand-in for EA Endure's Persistor<T>: saves one bucket of an account's data to the save server (a folder, see
// EndureServer) and keeps the copy it last saved under the local folder it is given. When the server's copy differs
// from that last saved copy (another device saved since), it asks the game's resolve callback to merge
// (last saved, attempted, on server), saves the merge and hands it to the game's loaded callback. The server takes one
// save a bucket every SendInterval seconds and answers RequestLimitExceeded to faster ones; ClearInterval lifts that
// for the next save. A Facebook account without an access token is refused (AuthenticationError); offline a save
// fails (NetworkError). Answers come on a later frame.
using System;
using UnityEngine;

namespace Endure
{
    public class Persistor<T> where T : class, PersistableData, new()
    {
        private const float SendInterval = 10f;

        private readonly string _localFolder;
        private readonly string _bucket;
        private readonly Func<T, T, T, T> _resolve;
        private readonly Action<T> _loaded;
        private float _lastSendTime = float.NegativeInfinity;

        private Persistor(string localFolder, Func<T, T, T, T> resolve, Action<T> loaded)
        {
            _localFolder = localFolder;
            _bucket = new T().getServerBucket();
            _resolve = resolve;
            _loaded = loaded;
        }

        // The poster and server URL name the real server; this stand-in's server is the EndureServer folder.
        public static Persistor<T> Create(UnityHttpStringPoster poster, string localFolder, string serverURL, Func<T, T, T, T> resolve, Action<T> loaded)
        {
            return new Persistor<T>(System.IO.Path.Combine(localFolder, "Endure"), resolve, loaded);
        }

        public void save(Account account, T data, Action<EndureResponseStatus> callback)
        {
            string attemptedJson = EndureServer.ToJson(data);
            EngineLoop.NextFrame(() =>
            {
                EndureResponseStatus status = Send(account, attemptedJson);
                if (callback != null)
                {
                    callback(status);
                }
            });
        }

        public void ClearInterval()
        {
            _lastSendTime = float.NegativeInfinity;
        }

        private EndureResponseStatus Send(Account account, string attemptedJson)
        {
            float now = Time.realtimeSinceStartup;
            if (now >= _lastSendTime && now - _lastSendTime < SendInterval)
            {
                return EndureResponseStatus.RequestLimitExceeded;
            }
            if (!EndureServer.Online)
            {
                return EndureResponseStatus.NetworkError;
            }
            if (account.IsFacebook && string.IsNullOrEmpty(account.FacebookAccessToken))
            {
                return EndureResponseStatus.AuthenticationError;
            }
            _lastSendTime = now;

            string serverPath = EndureServer.ServerFile(_bucket, account.Id);
            string lastSavedPath = EndureServer.FilePath(_localFolder, _bucket, account.Id);
            string serverJson = EndureServer.ReadText(serverPath);
            string lastSavedJson = EndureServer.ReadText(lastSavedPath);

            if (serverJson == null || serverJson == lastSavedJson)
            {
                EndureServer.WriteText(serverPath, attemptedJson);
                EndureServer.WriteText(lastSavedPath, attemptedJson);
                return EndureResponseStatus.Success;
            }

            T merged = _resolve(EndureServer.FromJson<T>(lastSavedJson), EndureServer.FromJson<T>(attemptedJson), EndureServer.FromJson<T>(serverJson));
            string mergedJson = EndureServer.ToJson(merged);
            EndureServer.WriteText(serverPath, mergedJson);
            EndureServer.WriteText(lastSavedPath, mergedJson);
            if (_loaded != null)
            {
                _loaded(merged);
            }
            return EndureResponseStatus.Success;
        }
    }
}
