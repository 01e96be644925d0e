/*
 * Turns a serialized list of key/value string entries into a dictionary for lookups.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class StringEntry
{
	public string key;
	public string value;
	
	public StringEntry(string inKey, string inValue)
	{
		key = inKey;
		value = inValue;
	}
}

public class LocalizationTable : MonoBehaviour 
{
	public List<StringEntry> strings;

	private Dictionary<string, string> _stringDictionary;

	private void GenerateStringDictionary()
	{
		int stringCount = (strings != null) ? strings.Count : 0;
		_stringDictionary = new Dictionary<string, string>(stringCount);
		for(int i=0; i<stringCount; i++)
		{
			StringEntry stringEntry = strings[i];
			// Keys must be unique, because Dictionary.Add throws on a duplicate.
			_stringDictionary.Add(stringEntry.key, stringEntry.value);
		}
	}
	
	public Dictionary<string, string> GetStringDictionary()
	{
		// Built on the first request and cached, so later edits to strings are not reflected; a
		// null list yields an empty dictionary.
		if(_stringDictionary == null)
		{
			GenerateStringDictionary();
		}
		return _stringDictionary;
	}
}
