// Stand-in for EA Endure's Loader<T>: loads one bucket of several accounts' data (e.g. friends' public data) from the
// save server (a folder, see EndureServer), else from the saves the server already holds for the Facebook stand-in's
// friends (stubs/Endure/server/<bucket>/<account id>.json); accounts with neither are left out. Answers on a later
// frame; offline it answers NetworkError with nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Endure
{
    public class Loader<T> where T : class, PersistableData, new()
    {
        private readonly string _bucket;

        private Loader()
        {
            _bucket = new T().getServerBucket();
        }

        // The poster and server URL name the real server; this stand-in's server is the EndureServer folder.
        public static Loader<T> Create(UnityHttpStringPoster poster, string serverURL)
        {
            return new Loader<T>();
        }

        public void load(string[] accountIds, Action<EndureResponseStatus, IDictionary<string, T>> callback)
        {
            string[] ids = (string[])accountIds.Clone();
            EngineLoop.NextFrame(() =>
            {
                var found = new Dictionary<string, T>();
                EndureResponseStatus status = EndureResponseStatus.NetworkError;
                if (EndureServer.Online)
                {
                    status = EndureResponseStatus.Success;
                    foreach (string id in ids)
                    {
                        string json = EndureServer.ReadText(EndureServer.ServerFile(_bucket, id)) ?? EndureServer.ReadText(EndureServer.FriendFile(_bucket, id));
                        if (json != null)
                        {
                            found[id] = EndureServer.FromJson<T>(json);
                        }
                    }
                }
                callback(status, found);
            });
        }
    }
}
