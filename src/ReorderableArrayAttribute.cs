using UnityEngine;

/// <summary>
/// Marks an array field to be drawn as a reorderable list in the editor; it changes nothing at run
/// time.
/// </summary>
public class ReorderableArrayAttribute : PropertyAttribute
{
}
