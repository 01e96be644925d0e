using System;
using System.Collections;
using UnityEngine;

/// <summary>Delayed and conditional calls, run as coroutines of the MonoBehaviour they are called on.</summary>
public static class MonoBehaviourExtensions
{
    /// <summary>Runs the action after the delay (in scaled seconds).</summary>
    public static void InvokeAsync(this MonoBehaviour behaviour, float delaySeconds, Action action)
    {
        behaviour.StartCoroutine(InvokeAsyncCoroutine(delaySeconds, action));
    }

    /// <summary>
    /// Runs the action once the condition holds, checking every frame (now first). Returns the started
    /// coroutine, which StopCoroutine can stop.
    /// </summary>
    public static IEnumerator InvokeWhenConditionIsTrue(this MonoBehaviour behaviour, Action action, Func<bool> condition)
    {
        IEnumerator routine = InvokeWhenConditionIsTrueCoroutine(action, condition);
        behaviour.StartCoroutine(routine);
        return routine;
    }

    /// <summary>Runs the routine every frame while the condition holds, then onComplete.</summary>
    public static void InvokeWhileConditionIsTrue(this MonoBehaviour behaviour, Action routine, Func<bool> condition, Action onComplete = null)
    {
        behaviour.StartCoroutine(InvokeWhileConditionIsTrueCoroutine(routine, condition, onComplete));
    }

    /// <summary>Puts every object marked with the label into its secondary layout, while the behaviour lives.</summary>
    public static void ActivateSecondaryTransforms(this MonoBehaviour behaviour, SecondaryTransform.Label label)
    {
        SecondaryTransform.Activate(label, behaviour);
    }

    private static IEnumerator InvokeAsyncCoroutine(float delaySeconds, Action action)
    {
        yield return new WaitForSeconds(delaySeconds);
        action();
    }

    private static IEnumerator InvokeWhenConditionIsTrueCoroutine(Action action, Func<bool> condition)
    {
        while (!condition())
        {
            yield return null;
        }
        action();
    }

    private static IEnumerator InvokeWhileConditionIsTrueCoroutine(Action routine, Func<bool> condition, Action onComplete)
    {
        while (condition())
        {
            routine();
            yield return null;
        }
        if (onComplete != null)
        {
            onComplete();
        }
    }
}
