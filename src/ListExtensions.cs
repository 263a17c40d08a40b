/*
 * Adds in-place Shuffle and Swap to any IList.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ListExtensions
{
    public static void Shuffle<T>(this IList<T> list)
    {
        System.Random rng = new System.Random();
        for (int i = 0; i < list.Count; i++)
        {
            // Next excludes its upper bound, so slot i swaps with a random index from i through
            // the last one.
            list.Swap(i, rng.Next(i, list.Count));
        }
    }

    public static void Swap<T>(this IList<T> list, int i, int j)
    {
        T temp = list[i];
        list[i] = list[j];
        list[j] = temp;
    }
}
