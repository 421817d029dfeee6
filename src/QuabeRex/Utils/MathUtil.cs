using System.Collections.Generic;
using QuabeRex.Actions;
using UnityEngine;

namespace QuabeRex.Utils
{
    public static class MathUtil
    {
        /// <summary>value clamped to [min, max].</summary>
        public static float Between(float min, float max, float value)
        {
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>Unclamped: t outside 0..1 extends the line past a or b.</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>A random index, each drawn in proportion to its weight; -1 when all weights are 0.</summary>
        public static int RandomByWeight(int[] weights)
        {
            int total = 0;
            foreach (int w in weights) if (w > 0) total += w;
            if (total <= 0) return -1;
            int roll = MTRandom.GetRandomInt(1, total);
            for (int i = 0; i < weights.Length; i++)
            {
                if (weights[i] <= 0) continue;
                roll -= weights[i];
                if (roll <= 0) return i;
            }
            return -1;
        }

        /// <summary>A random key, each drawn in proportion to its weight; default when none has weight.</summary>
        public static T RandomByWeight<T>(this Dictionary<T, int> weights)
        {
            List<T> keys = new List<T>(weights.Keys);
            int[] values = new int[keys.Count];
            for (int i = 0; i < keys.Count; i++) values[i] = weights[keys[i]];
            int index = RandomByWeight(values);
            return index < 0 ? default(T) : keys[index];
        }

        /// <summary>Shuffles the list in place (Fisher-Yates).</summary>
        public static void RandomShuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = MTRandom.Next(i + 1);
                T t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
        }

        public static void ShuffleList<T>(this List<T> list)
        {
            RandomShuffle(list);
        }
    }
}
