using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Fetches this player's A/B test variables from the game server (next to the server tunables) and hands
/// them to every registered ABTestable: to those registered before they arrive as soon as they arrive, and
/// to those registered later at registration. The data is a JSON object: string (or number/bool) members
/// are variables for everyone, object members are the variables of the resource of that name.
/// </summary>
public class ABTestManager : MonoBehaviour
{
    public const string DataFileName = "abTestData.json";

    // Seconds to wait before asking again when the server could not be reached.
    public float retryDelay = 30.0f;

    public event Action OnReceivedData;

    private List<ABTestable> _testables = new List<ABTestable>();
    private Dictionary<string, string> _commonVariables = new Dictionary<string, string>();
    private Dictionary<string, Dictionary<string, string>> _resourceVariables = new Dictionary<string, Dictionary<string, string>>();
    private bool _hasReceivedData = false;

    public bool HasReceivedData()
    {
        return _hasReceivedData;
    }

    public void RegisterTestable(ABTestable testable)
    {
        if (!_testables.Contains(testable))
        {
            _testables.Add(testable);
        }

        if (_hasReceivedData)
        {
            ApplyVariables(testable);
        }
    }

    public void UnregisterTestable(ABTestable testable)
    {
        _testables.Remove(testable);
    }

    private void Start()
    {
        StartCoroutine(FetchVariablesCoroutine());
    }

    private IEnumerator FetchVariablesCoroutine()
    {
        while (!_hasReceivedData)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                string url = ServerTunablesManager.GetBaseURL() + DataFileName;
                WWW www = new WWW(url);
                yield return www;

                if (www.error == null && ParseVariables(www.text))
                {
                    OnVariablesReceived();
                    yield break;
                }
                PDebug.LogWarning("<ABTestManager> Could not get the A/B test variables from " + url + ": " + (www.error ?? "bad data"));
            }
            yield return new WaitForSeconds(retryDelay);
        }
    }

    private bool ParseVariables(string json)
    {
        Dictionary<string, object> data = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
        if (data == null)
        {
            return false;
        }

        _commonVariables.Clear();
        _resourceVariables.Clear();
        foreach (KeyValuePair<string, object> pair in data)
        {
            Dictionary<string, object> resource = pair.Value as Dictionary<string, object>;
            if (resource != null)
            {
                Dictionary<string, string> variables = new Dictionary<string, string>();
                foreach (KeyValuePair<string, object> variable in resource)
                {
                    variables[variable.Key] = Convert.ToString(variable.Value, CultureInfo.InvariantCulture);
                }
                _resourceVariables[pair.Key] = variables;
            }
            else
            {
                _commonVariables[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
        }
        return true;
    }

    private void OnVariablesReceived()
    {
        _hasReceivedData = true;

        foreach (ABTestable testable in _testables.ToArray())
        {
            // A testable may unregister another while applying its own variables.
            if (_testables.Contains(testable))
            {
                ApplyVariables(testable);
            }
        }

        if (OnReceivedData != null)
        {
            OnReceivedData();
        }
    }

    private void ApplyVariables(ABTestable testable)
    {
        UnityEngine.Object component = testable as UnityEngine.Object;
        if (!ReferenceEquals(component, null) && component == null)
        {
            // Destroyed without unregistering.
            _testables.Remove(testable);
            return;
        }

        Dictionary<string, string> variables = new Dictionary<string, string>(_commonVariables);
        string resourceID = testable.GetABTestResourceID();
        Dictionary<string, string> resourceVariables;
        if (resourceID != null && _resourceVariables.TryGetValue(resourceID, out resourceVariables))
        {
            foreach (KeyValuePair<string, string> pair in resourceVariables)
            {
                variables[pair.Key] = pair.Value;
            }
        }
        testable.ApplyABTestVariables(variables);
    }

    #region Value conversion

    public static bool TryConvertValueAbsolute(string valueString, ref bool defaultValue)
    {
        bool value;
        int number;
        if (bool.TryParse(valueString, out value))
        {
            defaultValue = value;
            return true;
        }
        if (int.TryParse(valueString, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
        {
            defaultValue = number != 0;
            return true;
        }
        return false;
    }

    public static bool TryConvertValueAbsolute(string valueString, ref int defaultValue, int minValue = int.MinValue)
    {
        int value;
        if (!int.TryParse(valueString, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
        {
            return false;
        }
        defaultValue = Math.Max(value, minValue);
        return true;
    }

    public static bool TryConvertValueAbsolute(string valueString, ref float defaultValue, float minValue = float.MinValue)
    {
        float value;
        if (!float.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return false;
        }
        defaultValue = Math.Max(value, minValue);
        return true;
    }

    public static bool TryConvertValueAdditive(string valueString, ref int defaultValue, int minValue)
    {
        int delta;
        if (!int.TryParse(valueString, NumberStyles.Integer, CultureInfo.InvariantCulture, out delta))
        {
            return false;
        }
        defaultValue = Math.Max(defaultValue + delta, minValue);
        return true;
    }

    public static bool TryConvertValueAdditive(string valueString, ref float defaultValue, float minValue)
    {
        float delta;
        if (!float.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out delta))
        {
            return false;
        }
        defaultValue = Math.Max(defaultValue + delta, minValue);
        return true;
    }

    /// <summary>Multiplies the value, rounding up to a multiple of roundUpValue.</summary>
    public static bool TryConvertValueMultiplier(string valueString, ref int defaultValue, int minValue, int roundUpValue = 1)
    {
        double factor;
        if (!double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out factor))
        {
            return false;
        }
        int step = Math.Max(roundUpValue, 1);
        int value = (int)Math.Ceiling(defaultValue * factor / step - 1e-6) * step;
        defaultValue = Math.Max(value, minValue);
        return true;
    }

    public static bool TryConvertValueMultiplier(string valueString, ref float defaultValue, float minValue)
    {
        float factor;
        if (!float.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out factor))
        {
            return false;
        }
        defaultValue = Math.Max(defaultValue * factor, minValue);
        return true;
    }

    #endregion
}
