using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's extension methods on engine and .NET types. Angles are in degrees, measured
/// anticlockwise from the positive x axis; a tangent is the direction turned a quarter anticlockwise
/// and GetTangentR the same turned clockwise.
/// </summary>
public static class ExtentionMethods
{
    // Vectors
    public static Vector3 WithX(this Vector3 v, float x)
    {
        return new Vector3(x, v.y, v.z);
    }

    public static Vector3 WithY(this Vector3 v, float y)
    {
        return new Vector3(v.x, y, v.z);
    }

    public static Vector3 WithZ(this Vector3 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    public static Vector3 WithZ(this Vector2 v, float z = 0f)
    {
        return new Vector3(v.x, v.y, z);
    }

    public static Vector3 ToVector3(this Vector2 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    public static Vector2 Snap(this Vector2 v, float snap)
    {
        return Utils.Snap(v, snap);
    }

    public static float GetDirectionAngle(this Vector2 direction)
    {
        return Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    }

    public static Quaternion GetDirectionRotation(this Vector2 direction)
    {
        return Utils.GetDirectionRotation(direction);
    }

    public static Vector2 GetTangent(this Vector2 direction)
    {
        return new Vector2(-direction.y, direction.x);
    }

    public static Vector2 GetTangentR(this Vector2 direction)
    {
        return new Vector2(direction.y, -direction.x);
    }

    public static bool IsWithinAngle(this float angle, float min, float max)
    {
        return Utils.IsWithinAngle(angle, min, max);
    }

    // Colours
    public static Color WithAlpha(this Color colour, float alpha)
    {
        return new Color(colour.r, colour.g, colour.b, alpha);
    }

    // Rects
    /// <summary>
    /// The smallest rect holding both.
    /// </summary>
    public static Rect Encapsulate(this Rect rect, Rect other)
    {
        return Rect.MinMaxRect(Mathf.Min(rect.xMin, other.xMin), Mathf.Min(rect.yMin, other.yMin),
                               Mathf.Max(rect.xMax, other.xMax), Mathf.Max(rect.yMax, other.yMax));
    }

    // Game objects
    /// <summary>
    /// The first T on the object or, failing that, on its nearest ancestor that has one.
    /// </summary>
    public static T GetComponentInParents<T>(this GameObject obj) where T : Component
    {
        for (Transform tran = obj.transform; tran != null; tran = tran.parent)
        {
            T component = tran.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }

    public static bool IsInLayerMask(this GameObject obj, LayerMask mask)
    {
        return (mask.value & (1 << obj.layer)) != 0;
    }

    // Collections
    public static bool IsIndexValid<T>(this IList<T> list, int index)
    {
        return list != null && index >= 0 && index < list.Count;
    }

    /// <summary>
    /// Shuffles in place, with the engine's random numbers.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; --i)
        {
            int j = Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }

    public static List<T> ShuffleListCopy<T>(this List<T> list)
    {
        List<T> copy = new List<T>(list);
        copy.Shuffle();
        return copy;
    }

    // Strings
    public static string Truncate(this string text, int maxLength)
    {
        return text.Length <= maxLength ? text : text.Substring(0, maxLength);
    }
}
