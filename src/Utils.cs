using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Maths helpers. Angles are in degrees, anticlockwise from the positive x axis; an angle range
/// [min, max] may lie anywhere on the circle, and an angle is compared with it after being wrapped
/// to within half a turn of the range's middle.
/// </summary>
public static class Utils
{
    // Interface
    public static bool Approximately(float a, float b, float tolerance)
    {
        return Mathf.Abs(a - b) <= tolerance;
    }

    public static float ClampAngle(float angle, float min, float max)
    {
        return Mathf.Clamp(WrapAngleNear(angle, (min + max) * 0.5f), min, max);
    }

    public static bool IsWithinAngle(float angle, float min, float max)
    {
        float wrapped = WrapAngleNear(angle, (min + max) * 0.5f);
        return wrapped >= min && wrapped <= max;
    }

    public static Quaternion GetDirectionRotation(Vector2 direction)
    {
        return Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
    }

    public static Quaternion GetDirectionRotation(Vector3 direction)
    {
        return GetDirectionRotation((Vector2)direction);
    }

    /// <summary>
    /// The direction turned a quarter anticlockwise.
    /// </summary>
    public static Vector2 GetVector2Tangent(Vector2 direction)
    {
        return new Vector2(-direction.y, direction.x);
    }

    /// <summary>
    /// Normalises the vector in place and returns its length; a zero vector stays zero.
    /// </summary>
    public static float NormalizeMag(ref Vector2 vector)
    {
        float mag = vector.magnitude;
        if (mag > 0f)
        {
            vector = vector / mag;
        }
        return mag;
    }

    /// <summary>
    /// Maps value from [inMin, inMax] onto [outMin, outMax], clamped to the ends.
    /// </summary>
    public static float Interpolate(float outMin, float outMax, float inMin, float inMax, float value)
    {
        float t = inMax != inMin ? Mathf.Clamp01((value - inMin) / (inMax - inMin)) : (value >= inMax ? 1f : 0f);
        return outMin + (outMax - outMin) * t;
    }

    /// <summary>
    /// Cubic ease in and out of 0..1.
    /// </summary>
    public static float EaseCubic(float t)
    {
        t = Mathf.Clamp01(t);
        if (t < 0.5f)
        {
            return 4f * t * t * t;
        }
        float f = -2f * t + 2f;
        return 1f - f * f * f * 0.5f;
    }

    /// <summary>
    /// True on the frame game time crosses a multiple of the increment.
    /// </summary>
    public static bool GetTimeIncrementPassed(float increment)
    {
        if (increment <= 0f)
        {
            return true;
        }
        float time = Time.time;
        return Mathf.FloorToInt(time / increment) != Mathf.FloorToInt((time - Time.deltaTime) / increment);
    }

    /// <summary>
    /// Even-odd test of the point against the polygon's edges.
    /// </summary>
    public static bool IsPointInPolygon(Vector2 point, List<Vector2> polygon)
    {
        bool inside = false;
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            Vector2 a = polygon[i];
            Vector2 b = polygon[j];
            if ((a.y > point.y) != (b.y > point.y) &&
                point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
            {
                inside = !inside;
            }
        }
        return inside;
    }

    /// <summary>
    /// A fraction of the screen width, given for a 16:9 (1920x1080) screen, as the same distance
    /// on this screen's width.
    /// </summary>
    public static float NormalizeScreenRatioTo1080X(Camera camera, float ratio)
    {
        if (Screen.width <= 0 || Screen.height <= 0)
        {
            return ratio;
        }
        return ratio * (1920f / 1080f) * Screen.height / Screen.width;
    }

    /// <summary>
    /// The index wrapped into [0, count).
    /// </summary>
    public static int Repeat(int index, int count)
    {
        int result = index % count;
        return result < 0 ? result + count : result;
    }

    /// <summary>
    /// Gives the target's material the source's palette (its colour ramp), so a portrait or icon
    /// shows the same colours as the object it pictures.
    /// </summary>
    public static void SetPalettedClipShader(Renderer source, Renderer target)
    {
        if (source == null || target == null || source.sharedMaterial == null)
        {
            return;
        }

        Texture ramp = source.sharedMaterial.GetTexture(Constants.STR_COLORRAMP);
        if (ramp != null)
        {
            target.material.SetTexture(Constants.STR_COLORRAMP, ramp);
        }
    }

    public static float Snap(float value, float snap)
    {
        return snap != 0f ? (float)System.Math.Round(value / snap) * snap : value;
    }

    public static Vector2 Snap(Vector2 value, float snap = 1f)
    {
        return new Vector2(Snap(value.x, snap), Snap(value.y, snap));
    }

    public static Vector3 Snap(Vector3 value, float snap)
    {
        return new Vector3(Snap(value.x, snap), Snap(value.y, snap), Snap(value.z, snap));
    }

    public static void Swap<T>(ref T a, ref T b)
    {
        T temp = a;
        a = b;
        b = temp;
    }

    public static T[] CreateFilledArray<T>(int count, T value)
    {
        T[] array = new T[count];
        for (int i = 0; i < count; ++i)
        {
            array[i] = value;
        }
        return array;
    }

    // Local
    private static float WrapAngleNear(float angle, float centre)
    {
        float delta = (angle - centre) % 360f;
        if (delta > 180f)
        {
            delta -= 360f;
        }
        else if (delta < -180f)
        {
            delta += 360f;
        }
        return centre + delta;
    }
}
