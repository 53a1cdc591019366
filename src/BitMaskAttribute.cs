/*
 * Unity property attribute that stores a System.Type given where the field is declared.
 */
using UnityEngine;

public class BitMaskAttribute : PropertyAttribute
{
    public System.Type propType;
    public BitMaskAttribute(System.Type aType) { propType = aType; }
}
