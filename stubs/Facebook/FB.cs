// Stand-in for the Facebook Unity SDK's FB class (the old static API). It answers for one local player whose id, name,
// access token, friends and app requests come from stubs/Facebook/player.json. Init, login, graph calls (FB.API),
// app requests (FB.AppRequest) and deep links are answered on a later frame in the Graph API's JSON shapes. A login is
// kept in a file under Application.persistentDataPath so that the next FB.Init finds it, as the SDK does with the
// device's token cache; logout ends it. Offline (Application.internetReachability) every call fails.
// Test switches: FB.NextLoginResult (the next FB.Login succeeds, fails or is cancelled), FB.DeepLink (GetDeepLink's answer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Facebook;
using UnityEngine;

public static class FB
{
    public enum LoginResult { Success, Fail, Cancel }

    public static LoginResult NextLoginResult = LoginResult.Success;
    public static string DeepLink;

    public static bool IsLoggedIn { get; private set; }
    public static string UserId { get; private set; } = "";
    public static string AccessToken { get; private set; } = "";

    private const string SessionFileName = "FacebookSession.txt";
    private static JsonObject _player;
    private static long _nextRequestId = 300000000000001;
    private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static void Init(InitDelegate onInitComplete, string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests, HideUnityDelegate onHideUnity)
    {
        EngineLoop.NextFrame(() =>
        {
            if (status && !IsLoggedIn && File.Exists(SessionPath))
            {
                JsonObject player = ReadPlayer();
                if ((string)player["id"] == File.ReadAllText(SessionPath).Trim())
                {
                    StartSession(player);
                }
            }
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        });
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
        LoginResult result = NextLoginResult;
        NextLoginResult = LoginResult.Success;
        EngineLoop.NextFrame(() =>
        {
            string error = null;
            if (Offline)
            {
                error = "Network error: no connection";
            }
            else if (result == LoginResult.Fail)
            {
                error = "Login failed";
            }
            else if (result == LoginResult.Success)
            {
                StartSession(ReadPlayer());
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(SessionPath, UserId);
            }

            string text = null;
            if (error == null)
            {
                var answer = new JsonObject { ["is_logged_in"] = IsLoggedIn, ["user_id"] = UserId, ["access_token"] = AccessToken };
                text = answer.ToJsonString(_jsonOptions);
            }
            if (callback != null)
            {
                callback(new FBResult(text, error));
            }
        });
    }

    public static void Logout()
    {
        IsLoggedIn = false;
        UserId = "";
        AccessToken = "";
        _player = null;
        if (File.Exists(SessionPath))
        {
            File.Delete(SessionPath);
        }
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback)
    {
        EngineLoop.NextFrame(() =>
        {
            string error;
            string text = AnswerGraph(query, method, out error);
            if (callback != null)
            {
                callback(new FBResult(text, error));
            }
        });
    }

    public static void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
    {
        EngineLoop.NextFrame(() =>
        {
            FBResult result;
            if (Offline || !IsLoggedIn)
            {
                result = new FBResult(null, Offline ? "Network error: no connection" : "Not logged in");
            }
            else if (to == null || to.Length == 0)
            {
                // The SDK would let the player pick friends; this player picks no one, which reads as a cancel.
                result = new FBResult(new JsonObject { ["cancelled"] = true }.ToJsonString(_jsonOptions), null);
            }
            else
            {
                var recipients = new JsonArray();
                foreach (string id in to)
                {
                    recipients.Add(id);
                }
                var answer = new JsonObject { ["request"] = (_nextRequestId++).ToString(CultureInfo.InvariantCulture), ["to"] = recipients };
                result = new FBResult(answer.ToJsonString(_jsonOptions), null);
            }
            if (callback != null)
            {
                callback(result);
            }
        });
    }

    public static void GetDeepLink(FacebookDelegate callback)
    {
        string link = DeepLink;
        EngineLoop.NextFrame(() => callback(new FBResult(link, null)));
    }

    // Answers "me", "me/friends", "me/apprequests" (GET, with an optional "vX.Y/" prefix and "?fields=a,b") and DELETE of
    // an app request id, from the player's data.
    private static string AnswerGraph(string query, HttpMethod method, out string error)
    {
        error = null;
        if (Offline)
        {
            error = "Network error: no connection";
            return null;
        }
        if (!IsLoggedIn)
        {
            error = "An active access token must be used to query information about the current user.";
            return null;
        }

        string path = query.TrimStart('/');
        string fields = null;
        int queryStart = path.IndexOf('?');
        if (queryStart >= 0)
        {
            foreach (string pair in path.Substring(queryStart + 1).Split('&'))
            {
                if (pair.StartsWith("fields="))
                {
                    fields = Uri.UnescapeDataString(pair.Substring("fields=".Length));
                }
            }
            path = path.Substring(0, queryStart);
        }
        int slash = path.IndexOf('/');
        if (path.Length > 1 && path[0] == 'v' && char.IsDigit(path[1]) && slash > 0)
        {
            path = path.Substring(slash + 1);
        }

        if (method == HttpMethod.GET && path == "me")
        {
            return Select(_player, fields ?? "id,name").ToJsonString(_jsonOptions);
        }
        if (method == HttpMethod.GET && (path == "me/friends" || path == "me/apprequests"))
        {
            var list = new JsonArray();
            foreach (JsonNode item in (JsonArray)_player[path.Substring(3)])
            {
                list.Add(fields == null ? item.DeepClone() : Select((JsonObject)item, fields));
            }
            return new JsonObject { ["data"] = list }.ToJsonString(_jsonOptions);
        }
        if (method == HttpMethod.DELETE)
        {
            var requests = (JsonArray)_player["apprequests"];
            for (int i = 0; i < requests.Count; i++)
            {
                if ((string)requests[i]["id"] == path)
                {
                    requests.RemoveAt(i);
                    return "true";
                }
            }
        }
        error = "Unsupported request: " + method + " " + query;
        return null;
    }

    private static JsonObject Select(JsonObject source, string fields)
    {
        var result = new JsonObject { ["id"] = source["id"].DeepClone() };
        foreach (string field in fields.Split(','))
        {
            if (field != "id" && source.ContainsKey(field))
            {
                result[field] = source[field].DeepClone();
            }
        }
        return result;
    }

    private static void StartSession(JsonObject player)
    {
        // App requests take the session's start as their sending time, so that they are fresh.
        string now = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'", CultureInfo.InvariantCulture);
        foreach (JsonNode request in (JsonArray)player["apprequests"])
        {
            if (!((JsonObject)request).ContainsKey("created_time"))
            {
                request["created_time"] = now;
            }
        }
        _player = player;
        UserId = (string)player["id"];
        AccessToken = (string)player["access_token"];
        IsLoggedIn = true;
    }

    private static JsonObject ReadPlayer()
    {
        string folder = EngineLoop.FindRepoFolder("stubs/Facebook");
        if (folder == null)
        {
            throw new FileNotFoundException("Facebook stand-in: folder stubs/Facebook (player.json) not found");
        }
        return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "player.json"))).AsObject();
    }

    private static string SessionPath
    {
        get { return Path.Combine(Application.persistentDataPath, SessionFileName); }
    }

    private static bool Offline
    {
        get { return Application.internetReachability == NetworkReachability.NotReachable; }
    }
}
