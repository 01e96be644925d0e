/*
 * Static logging wrappers. Assert, the plain Log overloads and DrawLine have empty bodies, while
 * LogError, LogException and LogWarning forward to UnityEngine.Debug. The tagged and colored Log
 * variants build a string and pass it to the one-argument Log, so they output nothing either.
 */
using UnityEngine;

public class PDebug
{
    public static void Assert(bool condition, string msg)
	{
	}

    public static void Log(object message, Object context)
    {
    }

    public static void Log(string tag, string message)
    {
        // Produces "<tag> message" before handing off to the empty overload.
        Log("<" + tag + "> " + message);
    }

	public static void Log(object message)
	{
	}

	public static void LogError(object message, Object context)
	{
		Debug.LogError(message, context);
	}

	public static void LogError(object message)
	{
		Debug.LogError(message);
	}
	
	public static void LogException(System.Exception exception, Object context)
	{
		Debug.LogException(exception, context);
	}
	
	public static void LogException(System.Exception exception)
	{
		Debug.LogException(exception);
	}

	public static void LogWarning(object message, Object context)
	{
		Debug.LogWarning(message, context);
	}
	
	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}

    public static void LogColor(string color, object message)
    {
        // Wraps the message in a Unity rich-text color tag.
        Log("<color=" + color + ">" + message + "</color>");
    }

	public static void DrawLine(Vector3 start, Vector3 end)
	{
	}

	public static void DrawLine(Vector3 start, Vector3 end, Color color)
	{
	}
}
