using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// General extension methods: angles, lists, colours, rankings, null-safe Task calls and material
/// lerp coroutines.
/// </summary>
public static class ExtensionMethods
{
    #region Angles

    /// <summary>
    /// Unit vector for an angle in degrees measured counter-clockwise from +x: 0 gives (1,0), 90
    /// gives (0,1).
    /// </summary>
    public static Vector2 ConvertAngleDegreeFloatToVector2Direction(this float angleDegrees)
    {
        float radians = angleDegrees * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
    }

    #endregion

    #region Collections

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates).
    /// </summary>
    public static void ShuffleList<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }

    /// <summary>
    /// Every index holding the largest value, in ascending order; more than one means a tie. Empty
    /// for an empty array.
    /// </summary>
    public static List<int> IndexesOfMax(this int[] values)
    {
        List<int> indexes = new List<int>();
        for (int i = 0; i < values.Length; i++)
        {
            if (indexes.Count == 0 || values[i] > values[indexes[0]])
            {
                indexes.Clear();
                indexes.Add(i);
            }
            else if (values[i] == values[indexes[0]])
            {
                indexes.Add(i);
            }
        }
        return indexes;
    }

    /// <summary>
    /// A random element; the list must not be empty.
    /// </summary>
    public static T GetRandomItem<T>(this IList<T> list)
    {
        return list[Random.Range(0, list.Count)];
    }

    #endregion

    #region Colours and Text

    /// <summary>
    /// An outline that stands out from the colour: a dark shade of a light colour, a light tint of
    /// a dark one, keeping its hue.
    /// </summary>
    public static Color GetSmartOutlineColor(this Color color)
    {
        float luminance = 0.2126f * color.r + 0.7152f * color.g + 0.0722f * color.b;
        Color outline = luminance > 0.5f
            ? Color.Lerp(color, Color.black, 0.75f)
            : Color.Lerp(color, Color.white, 0.75f);
        outline.a = 1f;
        return outline;
    }

    /// <summary>
    /// Ordinal text for a 1-based rank: 1st, 2nd, 3rd, 4th ... 11th, 12th, 13th, 21st.
    /// </summary>
    public static string GetRankingString(this int ranking)
    {
        int lastTwoDigits = ranking % 100;
        if (lastTwoDigits >= 11 && lastTwoDigits <= 13)
        {
            return ranking + "th";
        }

        switch (ranking % 10)
        {
            case 1:
                return ranking + "st";
            case 2:
                return ranking + "nd";
            case 3:
                return ranking + "rd";
            default:
                return ranking + "th";
        }
    }

    #endregion

    #region Tasks

    /// <summary>
    /// False for a task that was never created.
    /// </summary>
    public static bool IsTaskRunning(this Task task)
    {
        return task != null && task.Running;
    }

    /// <summary>
    /// Stops the task if there is one.
    /// </summary>
    public static void StopTask(this Task task)
    {
        if (task != null)
        {
            task.Stop();
        }
    }

    /// <summary>
    /// Coroutine that ends once the task is no longer running; a missing task ends it at once.
    /// </summary>
    public static IEnumerator WaitForTaskToEnd(this Task task)
    {
        while (task.IsTaskRunning())
        {
            yield return null;
        }
    }

    #endregion

    #region Material Lerps

    /// <summary>
    /// Moves a float material property from start to end over the given seconds of game time.
    /// </summary>
    public static IEnumerator LerpMaterialFloatValueToPoint(this Material mat, string propertyName, float startValue, float endValue, float timeToLerp)
    {
        float elapsed = 0f;
        mat.SetFloat(propertyName, startValue);

        while (elapsed < timeToLerp)
        {
            yield return null;
            elapsed += Time.deltaTime;
            mat.SetFloat(propertyName, Mathf.Lerp(startValue, endValue, elapsed / timeToLerp));
        }

        mat.SetFloat(propertyName, endValue);
    }

    /// <summary>
    /// Moves a float material property from start to end, waits, then moves it back to start.
    /// </summary>
    public static IEnumerator LerpMaterialFloatValueToPointAndBack(this Material mat, string propertyName, float startValue, float endValue,
                                                                  float timeToLerpFirst, float timeToLerpSecond, float timeToWaitInBetweenLerps)
    {
        yield return mat.LerpMaterialFloatValueToPoint(propertyName, startValue, endValue, timeToLerpFirst);
        yield return new WaitForSeconds(timeToWaitInBetweenLerps);
        yield return mat.LerpMaterialFloatValueToPoint(propertyName, endValue, startValue, timeToLerpSecond);
    }

    /// <summary>
    /// Moves a float material property from start to end again and again, jumping back to start
    /// each time, until the task is stopped.
    /// </summary>
    public static IEnumerator EndlessLerpMaterialFloatValueToPoint(this Material mat, string propertyName, float startValue, float endValue, float timeToLerp)
    {
        while (true)
        {
            yield return mat.LerpMaterialFloatValueToPoint(propertyName, startValue, endValue, timeToLerp);
        }
    }

    /// <summary>
    /// Moves a float material property between the two bounds back and forth, waiting at each end,
    /// until the task is stopped.
    /// </summary>
    public static IEnumerator EndlessLerpMaterialFloatValueToPointAndBack(this Material mat, string propertyName, float lowerValue, float upperValue,
                                                                         float timeToLerpUp, float timeToLerpDown, float timeToWaitBeforeDirectionChange)
    {
        while (true)
        {
            yield return mat.LerpMaterialFloatValueToPoint(propertyName, lowerValue, upperValue, timeToLerpUp);
            yield return new WaitForSeconds(timeToWaitBeforeDirectionChange);
            yield return mat.LerpMaterialFloatValueToPoint(propertyName, upperValue, lowerValue, timeToLerpDown);
            yield return new WaitForSeconds(timeToWaitBeforeDirectionChange);
        }
    }

    #endregion
}
