/*
 * Sends log events as JSON POST requests to logglyURL when the server environment is not live.
 * Awake decides whether logging is on and records a level-started event. While logging is on,
 * OnEnable hooks Unity's log callback so errors, asserts and exceptions are forwarded, up to
 * maxExceptionsToLog per instance. Every event goes through log, which starts DoRequestJSON as a
 * coroutine to stamp, serialize and send it.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Text;
using MiniJSON;
using UnityEngine;

public class LogManager : MonoBehaviour
{
	public String logglyURL = "https://logs-01.loggly.com/inputs/YOUR_LOGGLY_TOKEN/tag/peggleMobile/";

    public int maxExceptionsToLog = 10;

    private bool loggingEnabled = true;

    private int _exceptionsLeftToLog;

	void Awake()
    {
        // Set in Awake, which Unity runs before OnEnable, so the log callback is hooked only when
        // logging is on.
        loggingEnabled = (Platform.GetServerEnv() != EPlatform_Server_Environment.Server_Environment_Live);

        if (loggingEnabled)
        {
            _exceptionsLeftToLog = maxExceptionsToLog;

            Hashtable returnHash = new Hashtable();
            returnHash["event"] = "Level started";
            returnHash["level"] = Application.loadedLevelName;
            log(returnHash);
        }
    }
    
    public void log(string message)
    {
        if (loggingEnabled)
        {
            StartCoroutine(DoRequest(logglyURL, message));
        }
    }
    
    public void log(Hashtable hash)
    {
        if (loggingEnabled)
        {
            StartCoroutine(DoRequestJSON(logglyURL, hash));
        }
    }

    IEnumerator DoRequest(String url, String message)
    {
        if (loggingEnabled)
        {
            Hashtable ht = new Hashtable();
            ht["message"] = message;
            // Plain messages are wrapped as a one-field object under "message" and sent through
            // the JSON path.
            return DoRequestJSON(url, ht);
        }
        else
        {
            return null;
        }
    }

    IEnumerator DoRequestJSON(String url, Hashtable hash)
    {
        if (loggingEnabled)
        {
            // The "o" format gives an ISO 8601 round-trip UTC time string.
            hash["timestamp"] = DateTime.UtcNow.ToString("o");
            hash["user_id"] = SystemInfo.deviceUniqueIdentifier;

            string json = MiniJSON.Json.Serialize(hash);
            byte[] postData = Encoding.ASCII.GetBytes(json);

            Hashtable headers = new Hashtable();
            headers["Content-Type"] = "application/json";

            WWW www = new WWW(url, postData, headers);

            yield return www;   // wait until request is done.
            
            if (!String.IsNullOrEmpty(www.error))
            {
                PDebug.Log("Failure sending data to Loggly: " + www.error);
            }
            else
            {
                PDebug.Log("Sent '" + json + "' to Loggly, response was: " + www.text);
            }
        }
    }
    
    void OnEnable()
    {
        if (loggingEnabled)
        {
            Application.RegisterLogCallback(HandleLog);
        }
    }

    void OnDisable()
    {
        if (loggingEnabled)
        {
            // Passing null removes the handler that OnEnable registered.
            Application.RegisterLogCallback(null);
        }
    }

	void HandleLog(string logString, string stackTrace, LogType type)
	{
        // disable warnings for now.
        //            Application.LogCallback.Error: ErrorLogging.CreateNewSigKill: _memory is empty to generate kill signature
        //            Application.LogCallback.Error: ErrorLogging.CreateCompressedDevModeLog: _memory is empty to generate completed dev mode report
        //            Application.LogCallback.Warning: failed to create Instance crash report. Ignoring
       
        if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
        {
            // This is a post-decrement: with maxExceptionsToLog at 10, the first 10 errors are
            // sent and every later one is dropped as the counter goes negative.
            if (_exceptionsLeftToLog-- <= 0)
            {
                return;
            }

            // the log manager automatically reports itself whenever the log contains errors.
            Hashtable ht = new Hashtable();
            ht["level"] = type.ToString();
            ht["message"] = logString;
            // Stack details are appended only for exceptions; other types keep the trailing
            // "details = " with nothing after it.
            ht["extra_data"] = "Scene name " + Application.loadedLevelName + ", details = ";

            if(type == LogType.Exception)
            {
                if (String.IsNullOrEmpty(stackTrace))
                {
                    // When Unity supplies no trace, the trace of this handler's own call is used
                    // instead.
                    ht["extra_data"] = ht["extra_data"] + new System.Diagnostics.StackTrace().ToString();
                }
                else
                {
                    ht["extra_data"] = ht["extra_data"] + stackTrace;
                }
            }

            log(ht);
        }
	}
}
