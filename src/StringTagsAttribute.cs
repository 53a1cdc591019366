/*
 * Unity property attribute with no data; its presence on a field is its only information.
 */
using UnityEngine;

public class StringTagsAttribute : PropertyAttribute
{
    public StringTagsAttribute() { }
}
