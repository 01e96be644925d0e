// Stand-in for NGUI's EventDelegate: a callback held either as a delegate or as a target component plus a method name
// (found by reflection, private and base-class methods too); lists of them are what NGUI buttons, toggles and sliders run.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Serialized as NGUI does (target and method name), so a copied prefab's buttons call the copy's methods.
[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [NonSerialized] private Callback _callback;
    [SerializeField] private MonoBehaviour _target;
    [SerializeField] private string _methodName;

    public EventDelegate(Callback call)
    {
        _callback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        _target = target;
        _methodName = methodName;
    }

    // Runs the callback; false when there is nothing to run (no callback, destroyed target or no such method).
    public bool Execute()
    {
        if (_callback != null)
        {
            _callback();
            return true;
        }
        if (_target == null || string.IsNullOrEmpty(_methodName))
        {
            return false;
        }
        MethodInfo method = FindMethod(_target.GetType(), _methodName);
        if (method == null)
        {
            Debug.LogError("EventDelegate: " + _target.GetType().Name + " has no method " + _methodName);
            return false;
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] args = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            Type type = parameters[i].ParameterType;
            args[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : (type.IsValueType ? Activator.CreateInstance(type) : null);
        }
        method.Invoke(_target, BindingFlags.DoNotWrapExceptions, null, args, null);
        return true;
    }

    // Runs every delegate of the list; a callback may change the list while it runs.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate del in list.ToArray())
        {
            if (del != null)
            {
                del.Execute();
            }
        }
    }

    // The overload with the fewest parameters, searching the type and then its bases.
    private static MethodInfo FindMethod(Type type, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = type; t != null; t = t.BaseType)
        {
            MethodInfo best = null;
            foreach (MethodInfo method in t.GetMethods(flags))
            {
                if (method.Name == name && (best == null || method.GetParameters().Length < best.GetParameters().Length))
                {
                    best = method;
                }
            }
            if (best != null)
            {
                return best;
            }
        }
        return null;
    }
}
