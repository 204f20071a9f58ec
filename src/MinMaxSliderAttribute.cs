/*
 * Attribute that only stores a float lower and upper bound for a serialized field.
 */
using UnityEngine;

public class MinMaxSliderAttribute : PropertyAttribute
{
    public readonly float max;
    public readonly float min;
    
    public MinMaxSliderAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
