using System;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// Class that contains helper methods that offer additional loosely related logic a bit more easily accessible without having to refer directly to the class where they were written.
/// </summary>
public static class HelperMethods
{
    /// <summary>
    /// Shuffles an array of type T with the help of System Random that should be initialised before running the method for all the iterations.
    /// </summary>
    public static void ShuffleArray<T> (Random systemRandom, T[] arrayToShuffle)
    {
        //Temporarily stored and calculated indexes
        int arraySize = arrayToShuffle.Length;

        //As long as the array is not fully mapped, take the next pure random index and swap it with the last unmapped index
        while (arraySize > 1)
        {
            // This is a Fisher–Yates shuffle. Next(n) returns a value from 0 to n - 1, and the
            // post-decrement makes arraySize the slot being filled. For length 3, an index from 0
            // to 2 swaps into slot 2, then an index from 0 to 1 swaps into slot 1. Arrays of
            // length 0 or 1 stay unchanged.
            int randomPosition = systemRandom.Next(arraySize--);
            T tmp = arrayToShuffle[arraySize];
            arrayToShuffle[arraySize] = arrayToShuffle[randomPosition];
            arrayToShuffle[randomPosition] = tmp;
        }
    }
}
