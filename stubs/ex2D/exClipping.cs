// Stand-in for the ex2D plug-in: exClipping, a clipping rectangle over a list of planes (holds them; clips nothing).
using System.Collections.Generic;
using UnityEngine;

public class exClipping : exPlane
{
    public bool isDyanmic;
    public List<exPlane> planes = new List<exPlane>();

    public void AddPlane(exPlane plane)
    {
        if (!planes.Contains(plane))
        {
            planes.Add(plane);
        }
    }

    public void RemovePlane(exPlane plane)
    {
        planes.Remove(plane);
    }
}
