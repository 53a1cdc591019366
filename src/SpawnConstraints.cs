using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The footprint of a spawnable prop and the rules for placing it in a room. m_bounds is relative
/// to the prop's position. A spawn position is a random point where the whole footprint lies inside
/// the room's floor and clear of the rects already taken; Vector2.zero means none was found.
/// </summary>
public class SpawnConstraints : MonoBehaviour
{
    [SerializeField] Rect m_bounds = new Rect(-4f, 0f, 8f, 8f);
    [SerializeField] int m_maxDuplicates = 0;
    [SerializeField] float m_zDepth = 90f;
    [SerializeField] int m_maxTries = 30;

    // Interface
    public Rect GetBoundsRect()
    {
        return m_bounds;
    }

    /// <summary>
    /// How many of this prop one room may hold; 0 means any number.
    /// </summary>
    public int GetMaxDuplicates()
    {
        return m_maxDuplicates;
    }

    public float GetZDepth()
    {
        return m_zDepth;
    }

    /// <summary>
    /// Makes the footprint a square reaching distance from its centre, so a position found keeps
    /// that far from the walls.
    /// </summary>
    public void SetBounds(float distance)
    {
        m_bounds = new Rect(-distance, -distance, distance * 2f, distance * 2f);
    }

    /// <summary>
    /// The room's floor polygon is relative to its room, and so are the positions tried; the result
    /// is in world space. propRects (world space) may be null to ignore other props. Rooms whose
    /// floor is not a plain rectangle test every corner of the footprint against the polygon.
    /// </summary>
    public Vector2 GetSpawnPosition(CollisionShape2D roomBounds, List<Rect> propRects, bool nonSquareBounds, BoundsPointData[] boundsPointData)
    {
        if (roomBounds == null || roomBounds.m_points == null || roomBounds.m_points.Count < 3)
        {
            return Vector2.zero;
        }

        List<Vector2> points = roomBounds.m_points;
        Vector2 origin = GetRoomOrigin(roomBounds);

        float xMin = points[0].x, xMax = points[0].x, yMin = points[0].y, yMax = points[0].y;
        foreach (Vector2 point in points)
        {
            xMin = Mathf.Min(xMin, point.x);
            xMax = Mathf.Max(xMax, point.x);
            yMin = Mathf.Min(yMin, point.y);
            yMax = Mathf.Max(yMax, point.y);
        }

        // Positions are drawn so the footprint's box stays inside the floor's box.
        float xLow = xMin - m_bounds.xMin, xHigh = xMax - m_bounds.xMax;
        float yLow = yMin - m_bounds.yMin, yHigh = yMax - m_bounds.yMax;
        if (xLow > xHigh || yLow > yHigh)
        {
            return Vector2.zero;
        }

        for (int i = 0; i < m_maxTries; ++i)
        {
            Vector2 local = new Vector2(Random.Range(xLow, xHigh), Random.Range(yLow, yHigh));
            Rect footprint = m_bounds;
            footprint.center += local;

            if (nonSquareBounds && !GetInsidePolygon(footprint, points))
            {
                continue;
            }

            Vector2 world = local + origin;
            if (world == Vector2.zero)
            {
                continue;
            }

            footprint.center += origin;
            if (propRects != null && propRects.Exists(rect => GetOverlaps(rect, footprint)))
            {
                continue;
            }

            return world;
        }

        return Vector2.zero;
    }

    // Local
    static Vector2 GetRoomOrigin(CollisionShape2D roomBounds)
    {
        // The floor points are relative to the room that owns the shape.
        for (Transform t = roomBounds.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<Room>() != null)
            {
                return t.position;
            }
        }
        return roomBounds.transform.position;
    }

    static bool GetInsidePolygon(Rect rect, List<Vector2> points)
    {
        return GetInsidePolygon(new Vector2(rect.xMin, rect.yMin), points)
            && GetInsidePolygon(new Vector2(rect.xMin, rect.yMax), points)
            && GetInsidePolygon(new Vector2(rect.xMax, rect.yMin), points)
            && GetInsidePolygon(new Vector2(rect.xMax, rect.yMax), points);
    }

    static bool GetInsidePolygon(Vector2 point, List<Vector2> points)
    {
        bool inside = false;
        for (int i = 0, j = points.Count - 1; i < points.Count; j = i++)
        {
            if ((points[i].y > point.y) != (points[j].y > point.y) &&
                point.x < (points[j].x - points[i].x) * (point.y - points[i].y) / (points[j].y - points[i].y) + points[i].x)
            {
                inside = !inside;
            }
        }
        return inside;
    }

    static bool GetOverlaps(Rect a, Rect b)
    {
        return a.xMin < b.xMax && a.xMax > b.xMin && a.yMin < b.yMax && a.yMax > b.yMin;
    }
}
