using System.Collections.Generic;
using Random = UnityEngine.Random;

public static class Extensions
{
    /// <summary>
    /// Wraps the value into 0..count-1, e.g. 6.Loop(6) is 0 and -1.Loop(6) is 5.
    /// </summary>
    public static int Loop(this int value, int count)
    {
        int result = value % count;
        return result < 0 ? result + count : result;
    }

    /// <summary>
    /// Shuffles the list in place with UnityEngine.Random.
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }
}
