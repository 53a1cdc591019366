using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Finds ways across a room's floor around the obstacles on it. The floor and obstacles are added as
/// polygons in world space; CalculateLinks then places a waypoint just off every corner, on the
/// walkable side, and links the waypoints that can see each other. FindNextPoint walks the shortest
/// chain of links and returns the first point to head for.
/// </summary>
public class Pathfinder
{
    class Node
    {
        public Vector2 m_position;
        public List<int> m_links = new List<int>();
    }

    // How far off a corner its waypoint sits.
    static readonly float NODE_OFFSET = 2.0f;

    List<Vector2[]> m_floors = new List<Vector2[]>();
    List<Vector2[]> m_obstacles = new List<Vector2[]>();
    List<Node> m_nodes = new List<Node>();

    // Interface
    public void AddPolygon(Vector2[] points, bool obstacle)
    {
        if (points == null || points.Length < 3)
        {
            return;
        }

        if (obstacle)
        {
            m_obstacles.Add((Vector2[])points.Clone());
        }
        else
        {
            m_floors.Add((Vector2[])points.Clone());
        }
    }

    /// <summary>
    /// Rebuilds the waypoints and their links from the polygons added so far. padding keeps the
    /// waypoints that much further from the corners.
    /// </summary>
    public void CalculateLinks(int padding)
    {
        m_nodes.Clear();
        float offset = NODE_OFFSET + padding;

        foreach (Vector2[] floor in m_floors)
        {
            AddCornerNodes(floor, offset, false);
        }
        foreach (Vector2[] obstacle in m_obstacles)
        {
            AddCornerNodes(obstacle, offset, true);
        }

        for (int i = 0; i < m_nodes.Count; ++i)
        {
            for (int j = i + 1; j < m_nodes.Count; ++j)
            {
                if (GetClear(m_nodes[i].m_position, m_nodes[j].m_position))
                {
                    m_nodes[i].m_links.Add(j);
                    m_nodes[j].m_links.Add(i);
                }
            }
        }
    }

    /// <summary>
    /// The target itself when it can be walked to in a straight line, or when no way to it is known;
    /// otherwise the first waypoint on the shortest way.
    /// </summary>
    public Vector2 FindNextPoint(Vector2 from, Vector2 to)
    {
        if (GetClear(from, to))
        {
            return to;
        }

        // Dijkstra over the waypoints; the start and the target are joined to every waypoint they
        // can see.
        int count = m_nodes.Count;
        float[] distance = new float[count];
        int[] first = new int[count];
        bool[] done = new bool[count];
        for (int i = 0; i < count; ++i)
        {
            distance[i] = float.MaxValue;
            first[i] = -1;
            if (GetClear(from, m_nodes[i].m_position))
            {
                distance[i] = (m_nodes[i].m_position - from).magnitude;
                first[i] = i;
            }
        }

        float bestTotal = float.MaxValue;
        int bestFirst = -1;
        while (true)
        {
            int current = -1;
            for (int i = 0; i < count; ++i)
            {
                if (!done[i] && distance[i] < float.MaxValue && (current < 0 || distance[i] < distance[current]))
                {
                    current = i;
                }
            }
            if (current < 0 || distance[current] >= bestTotal)
            {
                break;
            }
            done[current] = true;

            Node node = m_nodes[current];
            if (GetClear(node.m_position, to))
            {
                float total = distance[current] + (to - node.m_position).magnitude;
                if (total < bestTotal)
                {
                    bestTotal = total;
                    bestFirst = first[current];
                }
            }

            foreach (int link in node.m_links)
            {
                float linkDistance = distance[current] + (m_nodes[link].m_position - node.m_position).magnitude;
                if (!done[link] && linkDistance < distance[link])
                {
                    distance[link] = linkDistance;
                    first[link] = first[current];
                }
            }
        }

        return bestFirst >= 0 ? m_nodes[bestFirst].m_position : to;
    }

    // Local
    void AddCornerNodes(Vector2[] polygon, float offset, bool obstacle)
    {
        for (int i = 0; i < polygon.Length; ++i)
        {
            Vector2 corner = polygon[i];
            Vector2 toPrev = (polygon[(i + polygon.Length - 1) % polygon.Length] - corner).normalized;
            Vector2 toNext = (polygon[(i + 1) % polygon.Length] - corner).normalized;
            Vector2 direction = (toPrev + toNext).normalized;
            if (direction.sqrMagnitude < 0.5f)
            {
                // A straight edge: any point beside it will do.
                direction = new Vector2(-toNext.y, toNext.x);
            }

            // The bisector points into the polygon at a convex corner and out of it at a concave
            // one; the waypoint goes to whichever side is walkable.
            Vector2 position = corner + direction * offset;
            if (GetInsidePolygon(position, polygon) == obstacle)
            {
                position = corner - direction * offset;
            }

            if (GetWalkable(position))
            {
                Node node = new Node();
                node.m_position = position;
                m_nodes.Add(node);
            }
        }
    }

    bool GetWalkable(Vector2 point)
    {
        if (m_floors.Count > 0 && !m_floors.Exists(floor => GetInsidePolygon(point, floor)))
        {
            return false;
        }
        return !m_obstacles.Exists(obstacle => GetInsidePolygon(point, obstacle));
    }

    /// <summary>
    /// True when the straight line crosses no edge and its middle is on walkable floor. Polygons
    /// that hold an end point are not counted, so a walker standing in an obstacle or a doorway can
    /// still get out.
    /// </summary>
    bool GetClear(Vector2 a, Vector2 b)
    {
        Vector2 middle = (a + b) * 0.5f;

        bool endsOnFloor = true;
        foreach (Vector2[] floor in m_floors)
        {
            if (GetCrossesEdge(a, b, floor))
            {
                return false;
            }
        }
        if (m_floors.Count > 0)
        {
            endsOnFloor = m_floors.Exists(floor => GetInsidePolygon(a, floor)) && m_floors.Exists(floor => GetInsidePolygon(b, floor));
            if (endsOnFloor && !m_floors.Exists(floor => GetInsidePolygon(middle, floor)))
            {
                return false;
            }
        }

        foreach (Vector2[] obstacle in m_obstacles)
        {
            if (GetInsidePolygon(a, obstacle) || GetInsidePolygon(b, obstacle))
            {
                continue;
            }
            if (GetCrossesEdge(a, b, obstacle) || GetInsidePolygon(middle, obstacle))
            {
                return false;
            }
        }
        return true;
    }

    static bool GetCrossesEdge(Vector2 a, Vector2 b, Vector2[] polygon)
    {
        for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
        {
            if (GetSegmentsCross(a, b, polygon[j], polygon[i]))
            {
                return true;
            }
        }
        return false;
    }

    static bool GetSegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
    {
        float d1 = Cross(d - c, a - c);
        float d2 = Cross(d - c, b - c);
        float d3 = Cross(b - a, c - a);
        float d4 = Cross(b - a, d - a);
        return ((d1 > 0f && d2 < 0f) || (d1 < 0f && d2 > 0f)) && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f));
    }

    static float Cross(Vector2 u, Vector2 v)
    {
        return u.x * v.y - u.y * v.x;
    }

    static bool GetInsidePolygon(Vector2 point, Vector2[] polygon)
    {
        bool inside = false;
        for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
        {
            if ((polygon[i].y > point.y) != (polygon[j].y > point.y) &&
                point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
            {
                inside = !inside;
            }
        }
        return inside;
    }
}
