/*
 * Casts each element of an untyped array to T lazily, as it is enumerated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ArrayExtensions
{
    public static IEnumerable<T> ToEnumerable<T>(this System.Array target)
    {
        foreach (var item in target)
            yield return (T)item;
    }
}
