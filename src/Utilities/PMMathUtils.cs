using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Custom Math Utility class for new Math functions.
/// </summary>
public class PMMathUtils
{
    /// <summary>
    /// Selects an item in a list based upon its weight. 
    /// If all of the elements have weight <= 0, then the last element is selected.
    /// </summary>
    /// <typeparam name="T">
    /// The type the list is based on <see cref="T"/>
    /// </typeparam>
    /// <param name="list">
    /// The generic list to pick a random element from <see cref="List{T}"/>
    /// </param>
    /// <param name="weightFunction">
    /// A function that takes in an element of the <paramref name="list"/> and outputs the weight of the given item <see cref="Func{T, TResult}"/>
    /// </param>
    /// <returns>The element picked from the list <see cref="T"/></returns>
    public static T WeightedSelect<T>(List<T> list, Func<T, float> weightFunction)
    {
        float totalWeight = 0.0f;
        int count = list.Count;

        if (count == 0)
        {
            throw new ArgumentException("Cannot select element from empty list");
        }

        for (int i = 0; i < count; i++)
        {
            // Negative weights count as 0, so they never extend the range.
            totalWeight += Mathf.Max(weightFunction(list[i]), 0.0f);
        }

        // Unity's float Range can return totalWeight itself; the last-index check covers that.
        float randomResult = UnityEngine.Random.Range(0.0f, totalWeight);
        float currResult = 0.0f;

        // If no element is selected, choose the first element
        T selectedElement = list[0];

        for (int i = 0; i < count; i++)
        {
            var currElement = list[i];
            currResult += Mathf.Max(weightFunction(currElement), 0.0f);

            // With weights 1 and 3, total 4: r below 1 picks the first, otherwise the second. The
            // strict > skips zero-weight entries, and all-zero weights pick the last element.
            if (currResult > randomResult || i == count - 1)
            {
                selectedElement = currElement;
                break;
            }
        }

        return selectedElement;
    }

    /// <summary>
    /// theta is in radians and the rotation is about z. The result's z is always 0.
    /// </summary>
    public static Vector3 RotateVector3(Vector3 inVector, float theta)
    {
        float sinTheta = (float)Math.Sin((double)theta);
        float cosTheta = (float)Math.Cos((double)theta);

        return new Vector3(inVector.x * cosTheta - inVector.y * sinTheta, inVector.x * sinTheta + inVector.y * cosTheta );
    }
}
