// Stand-in for the ex2D plug-in: exAtlas, a texture atlas (holds its elements' names and rectangles; no texture).
using UnityEngine;

public class exAtlas : ScriptableObject
{
    [System.Serializable]
    public class Element
    {
        public string name;
        public Rect trimRect;
    }

    public Element[] elements = new Element[0];

    public int GetIndexByName(string elementName)
    {
        for (int i = 0; i < elements.Length; ++i)
        {
            if (elements[i] != null && elements[i].name == elementName)
            {
                return i;
            }
        }
        return -1;
    }
}
