using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The game's strings. The English table ships as Resources/Localization/en (entries of key and value, the
/// form of LocalizationTable); its locale is an attribute of the table.
/// </summary>
public class LocalizationManager
{
	private const string StringTableResource = "Localization/en";
	private const string TableObjectName = "_LocalizationTable";

	private static LocalizationManager _instance;

	private Dictionary<string, string> _strings;
	private string _locale = string.Empty;

	public static LocalizationManager GetInstance()
	{
		if (_instance == null)
		{
			_instance = new LocalizationManager();
		}
		return _instance;
	}

	private LocalizationManager()
	{
		List<StringEntry> entries = new List<StringEntry>();

		TextAsset tableAsset = Resources.Load(StringTableResource, typeof(TextAsset)) as TextAsset;
		if (tableAsset == null)
		{
			PDebug.LogError("<LocalizationManager> String table not found: " + StringTableResource);
		}
		else
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(tableAsset.text);
			_locale = document.DocumentElement.GetAttribute("locale");
			foreach (XmlElement entry in document.DocumentElement.GetElementsByTagName("StringEntry"))
			{
				entries.Add(new StringEntry(entry.GetAttribute("key"), entry.InnerText));
			}
		}

		GameObject tableObject = new GameObject(TableObjectName);
		UnityEngine.Object.DontDestroyOnLoad(tableObject);
		LocalizationTable table = tableObject.AddComponent<LocalizationTable>();
		table.strings = entries;
		_strings = table.GetStringDictionary();
	}

	/// <summary>The locale of the string table, e.g. "en_US".</summary>
	public string currentLocale
	{
		get { return _locale; }
	}

	/// <summary>
	/// The string for the key, with each replacement token (e.g. "{COUNT}") replaced by its value.
	/// A key missing from the table comes back as itself.
	/// </summary>
	public string GetLocalizedString(string key, Dictionary<string, string> replacements = null)
	{
		string text;
		if (key == null || !_strings.TryGetValue(key, out text))
		{
			PDebug.LogWarning("<LocalizationManager> No string for key " + key);
			text = key ?? string.Empty;
		}

		if (replacements != null)
		{
			foreach (KeyValuePair<string, string> replacement in replacements)
			{
				text = text.Replace(replacement.Key, replacement.Value);
			}
		}
		return text;
	}

	/// <summary>Legal pages take the language code, e.g. ".../WEBTERMS/US/{0}/PC/" gets "en".</summary>
	public string FormatTOSLinkForLocale(string url)
	{
		return string.Format(url, GetLanguageCode());
	}

	/// <summary>Help pages take the lower-case locale, e.g. ".../{0}/mobile-faq/..." gets "en-us".</summary>
	public string FormatHelpLinkForLocale(string url)
	{
		return string.Format(url, _locale.Replace('_', '-').ToLowerInvariant());
	}

	/// <summary>A time span as hours:minutes:seconds, e.g. "23:59:07".</summary>
	public string GetTimeString(TimeSpan span)
	{
		return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
	}

	private string GetLanguageCode()
	{
		int separator = _locale.IndexOf('_');
		return (separator < 0) ? _locale : _locale.Substring(0, separator);
	}
}
