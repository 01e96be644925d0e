using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The native platform layer: versions, server environment, number formatting, a persistent key/value
/// registry, deep links, and the platform-specific calls of the IPlatform that PlatformDecider picks.
/// </summary>
public static class Platform
{
	private const string BundleVersion = "1.0.0";
	private const string MajorVersion = "1";
	private const string CurrentLanguage = "English";

	// Setting that selects the game servers: "Live" (default) or "Stage".
	private const string ServerEnvironmentSetting = "PEGGLE_SERVER_ENV";
	private const string ServerEnvironmentPrefix = "Server_Environment_";

	private const string RegistryFileName = "registry.json";

	private static IPlatform _platform;

	private static string _deepLinkObjectName;
	private static List<string> _deepLinkSchemes = new List<string>();
	private static Dictionary<string, string> _deepLinkCommands = new Dictionary<string, string>();

	public static IPlatform GetPlatform()
	{
		if (_platform == null)
		{
			_platform = new PlatformDecider().Decide();
			// Every UltraInterfaceAndroid call gets the platform first: the Ultra ads plug-in is bound here, on any platform.
			AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			UltraInterfaceAndroid.Init(activity, new AndroidJavaClass("com.ea.ultra.UltraPlugin"));
		}
		return _platform;
	}

	public static string GetBundleVersion()
	{
		return BundleVersion;
	}

	public static string GetMajorVersion()
	{
		return MajorVersion;
	}

	public static EPlatform_Server_Environment GetServerEnv()
	{
		string setting = Environment.GetEnvironmentVariable(ServerEnvironmentSetting);
		EPlatform_Server_Environment env;
		if (!string.IsNullOrEmpty(setting) && Enum.TryParse(ServerEnvironmentPrefix + setting.Trim(), true, out env))
		{
			return env;
		}
		return EPlatform_Server_Environment.Server_Environment_Live;
	}

	public static string FormatNumber(int number)
	{
		return number.ToString("#,0", CultureInfo.InvariantCulture);
	}

	public static string GetCurrentLanguage()
	{
		return CurrentLanguage;
	}

	#region Registry

	public static string ReadDataFromRegistry(string key, string defaultValue)
	{
		string value;
		return ReadRegistry().TryGetValue(key, out value) ? value : defaultValue;
	}

	public static void WriteDataToRegistry(string key, string value)
	{
		Dictionary<string, string> registry = ReadRegistry();
		registry[key] = value;

		string path = GetRegistryPath();
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, JsonSerializer.Serialize(registry));
	}

	private static string GetRegistryPath()
	{
		return Path.Combine(Application.persistentDataPath, RegistryFileName);
	}

	private static Dictionary<string, string> ReadRegistry()
	{
		string path = GetRegistryPath();
		if (File.Exists(path))
		{
			try
			{
				Dictionary<string, string> registry = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
				if (registry != null)
				{
					return registry;
				}
			}
			catch (Exception e)
			{
				PDebug.LogWarning("<Platform> Could not read the registry " + path + ": " + e.Message);
			}
		}
		return new Dictionary<string, string>();
	}

	#endregion

	#region Deep links

	public static void RegisterDeepLinkObject(string objectName)
	{
		_deepLinkObjectName = objectName;
	}

	public static void RegisterDeepLinkScheme(string scheme)
	{
		if (!_deepLinkSchemes.Exists(s => string.Equals(s, scheme, StringComparison.OrdinalIgnoreCase)))
		{
			_deepLinkSchemes.Add(scheme);
		}
	}

	public static void RegisterDeepLinkCommand(string command, string methodName)
	{
		_deepLinkCommands[command] = methodName;
	}

	/// <summary>
	/// The app was opened through a link such as "pegglex://facebook/param": if the scheme and the command are
	/// registered, the command's method is sent to the registered GameObject with the rest of the link.
	/// </summary>
	public static bool OpenDeepLink(string url)
	{
		int schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
		if (schemeEnd <= 0)
		{
			return false;
		}

		string scheme = url.Substring(0, schemeEnd);
		if (!_deepLinkSchemes.Exists(s => string.Equals(s, scheme, StringComparison.OrdinalIgnoreCase)))
		{
			return false;
		}

		string rest = url.Substring(schemeEnd + 3);
		int commandEnd = rest.IndexOfAny(new char[] { '/', '?' });
		string command = (commandEnd < 0) ? rest : rest.Substring(0, commandEnd);
		string param = (commandEnd < 0) ? string.Empty : rest.Substring(commandEnd + 1);

		string methodName;
		if (!_deepLinkCommands.TryGetValue(command, out methodName))
		{
			return false;
		}

		GameObject target = string.IsNullOrEmpty(_deepLinkObjectName) ? null : GameObject.Find(_deepLinkObjectName);
		if (target == null)
		{
			PDebug.LogWarning("<Platform> No deep link object to receive " + url);
			return false;
		}

		target.SendMessage(methodName, param);
		return true;
	}

	#endregion

	#region Platform specific

	public static void ShowFBRequestDialog(string title, string message, string to, string data)
	{
		GetPlatform().ShowFBRequestDialog(title, message, to, data);
	}

	public static void Vibrate(string pattern)
	{
		GetPlatform().Vibrate(pattern);
	}

	public static void RegisterRemoteNotifications()
	{
		GetPlatform().RegisterRemoteNotifications();
	}

	public static void Resume()
	{
		GetPlatform().Resume();
	}

	public static void CleanUp()
	{
		GetPlatform().CleanUp();
	}

	#endregion
}
